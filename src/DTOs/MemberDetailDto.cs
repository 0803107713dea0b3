/*
 * Holds one member's full details as a positional record with init-only properties, pairing each
 * referenced id with an optional display name and including the member's payment transactions.
 */
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Record equality compares PaymentTransactions by list reference, so two instances whose
/// transactions sit in separate lists are unequal even when the transactions match.
/// </summary>
public record MemberDetailDto(
    Guid Id, string MemberNo, string FullName, string? BloodGroup,
    int MembershipTypeId, string? MembershipTypeName,
    Guid SquadId, string? SquadName,
    Guid SquadLocationId, string? SquadLocationName,
    int OrganizationId, string? OrganizationName, string? BranchName,
    string? MobileNo, string? WhatsappNo, string? Email,
    string? OfficeAddress, string? OfficePin,
    string? ResidenceAddress, string? ResidencePin,
    string? CulturalActivities,
    MemberStatus Status, bool IsMailingEnabled,
    DateTime DateJoined, DateTime? ExpiryDate,
    string? PhotoUrl, string? Remarks,
    List<PaymentTransactionDto> PaymentTransactions,
    RenewalStatus RenewalStatus,
    Guid? CreatedById, string? CreatedBy,
    Guid? UpdatedById, string? UpdatedBy,
    CommunicationAddressType AddressType);
