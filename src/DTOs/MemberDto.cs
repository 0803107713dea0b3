/*
 * Carries one member's profile as a flat, immutable record, with each related item's display name
 * beside its id, plus status, renewal state and an optional pending payment.
 */
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.DTOs;

/// <summary>
/// As a positional record it compares by value across all fields, and the nullable members mark
/// which contact, address, expiry, photo and renewal values may be absent.
/// </summary>
public record MemberDto(
    Guid Id,
    string MemberNo,
    string FullName,
    string BloodGroup,
    int MembershipTypeId,
    string MembershipTypeName,
    Guid SquadId,
    string SquadName,
    Guid SquadLocationId,
    string SquadLocationName,
    int OrganizationId,
    string OrganizationName,
    string BranchName,
    string MobileNo,
    string? WhatsappNo,
    string Email,
    string? OfficeAddress,
    string? OfficePin,
    string? ResidenceAddress,
    string? ResidencePin,
    string? CulturalActivities,
    MemberStatus Status,
    bool IsMailingEnabled,
    DateTime DateJoined,
    DateTime? ExpiryDate,
    string? PhotoUrl,
    string? Remarks,
    PaymentTransactionDto? PendingPaymentTransaction,
    RenewalStatus RenewalStatus,
    Guid? PendingRenewalId,
    CommunicationAddressType AddressType
);
