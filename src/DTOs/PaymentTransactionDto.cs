/*
 * Immutable output record for a payment transaction, with its status and nullable approval or
 * rejection fields.
 */
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.DTOs;

/// <summary>
/// RenewalId is nullable, so a transaction here need not reference a renewal.
/// </summary>
public record PaymentTransactionDto(
    Guid Id,
    Guid? RenewalId,
    decimal Amount,
    string? PaymentMethod,
    string? TransactionReference,
    string? CtsChequeNo,
    DateTime? PaymentDate,
    PaymentStatus Status,
    DateTime? ApprovalDate,
    string? ApprovedBy,
    string? RejectionReason,
    string? ProcessedBy);
