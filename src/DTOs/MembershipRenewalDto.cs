/*
 * Immutable records carry membership renewal data: one shape for reading a renewal with member
 * details and an optional payment, and separate shapes for creating and updating it.
 */
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.DTOs;

public record MembershipRenewalDto(
    Guid Id,
    Guid MemberId,
    int MembershipTypeId,
    string MemberNo,
    string SquadCode,
    string MemberName,
    DateTime RenewalDate,
    DateTime PreviousExpiryDate,
    DateTime NewExpiryDate,
    PaymentTransactionDto? PaymentTransaction
);

/// <summary>
/// The payment transaction defaults to null, so callers may omit it entirely.
/// </summary>
public record CreateMembershipRenewalDto(
    Guid MemberId,
    int? MembershipTypeId, // Optional
    DateTime RenewalDate,
    DateTime PreviousExpiryDate,
    DateTime NewExpiryDate,
    CreatePaymentTransactionDto? PaymentTransaction = null // Optional
);

public record UpdateMembershipRenewalDto(
    DateTime? RenewalDate,
    DateTime? NewExpiryDate,
    UpdatePaymentTransactionDto? PaymentTransaction = null
);
