using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Update request for a member; a null or blank value leaves the stored value unchanged, except
/// AddressType, which is always applied.
/// </summary>
public record UpdateMemberDto(
    string FullName,
    string? BloodGroup,
    int? MembershipTypeId,
    Guid? SquadLocationId,
    string MobileNo,
    string? WhatsappNo,
    string? Email,
    string? OfficeAddress,
    string? OfficePin,
    string? ResidenceAddress,
    string? ResidencePin,
    string? CulturalActivities,
    MemberStatus? Status,
    bool? IsMailingEnabled,
    DateTime? DateJoined,
    DateTime? ExpiryDate,
    string? PhotoUrl,
    string? Remarks,
    CommunicationAddressType AddressType);
