/*
 * Carries the input for creating a member as one immutable positional record, with nullable fields
 * for optional details and an optional nested payment transaction.
 */
using MembershipPortal.Shared.Enums;
using System;

namespace MembershipPortal.Application.DTOs
{
    /// <summary>
    /// Positional parameters become init-only properties compared by value; PaymentTransaction and
    /// ExpiryDate may be null, so a member can be described without a payment or an end date.
    /// </summary>
    public record CreateMemberDto(
        string MemberNo,
        string FullName,
        string? BloodGroup,
        int MembershipTypeId,
        Guid SquadLocationId,
        string MobileNo,
        string? WhatsappNo,
        string? Email,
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
        CommunicationAddressType AddressType,
        CreatePaymentTransactionDto? PaymentTransaction
        );

  
}
