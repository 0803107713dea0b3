/*
 * Holds one member's details as an immutable row in which every value, including the mailing flag
 * and both dates, is already text.
 */
namespace MembershipPortal.Application.DTOs;

/// <summary>
/// As a positional record it compares by value across all nineteen fields; the nullable fields may
/// be left empty.
/// </summary>
public record MemberExcelExportDto(
    string MemberNo,
    string FullName,
    string? BloodGroup,
    string MembershipTypeName,
    string SquadLocationName,
    string MobileNo,
    string? WhatsappNo,
    string? Email,
    string? OfficeAddress,
    string? OfficePin,
    string? ResidenceAddress,
    string? ResidencePin,
    string? CulturalActivities,
    string Status,
    string RenewalStatus,
    string IsMailingEnabled,
    string DateJoined,
    string ExpiryDate,
    string? Remarks
);
