/*
 * Builds member views from a Member: a list row, a detail view and a mailing label, plus a
 * spreadsheet row made from the list row, so the spreadsheet can only hold what ToDto copied.
 * ToDto and ToDetailDto read MembershipType and SquadLocation with its Squad and Organization, and
 * the label reads MembershipType, so these must be loaded first.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class MemberExtensions
{
    /// <summary>
    /// Only the first Pending transaction without a RenewalId is shown, or null if there is none.
    /// The pending renewal id comes from the first renewal whose PaymentTransaction is Pending, so
    /// each renewal's transaction must be loaded. The location name joins organization and branch:
    /// for example, Alpha and East give "Alpha - East".
    /// </summary>
    public static MemberDto ToDto(this Member member) => new(
        member.Id,
        member.MemberNo,
        member.FullName,
        member.BloodGroup,
        member.MembershipTypeId,
        member.MembershipType.DisplayName,
        member.SquadLocation.SquadId,
        member.SquadLocation.Squad.Name,
        member.SquadLocationId,
        member.SquadLocation.Organization.Name + " - " + member.SquadLocation.BranchName,
        member.SquadLocation.OrganizationId,
        member.SquadLocation.Organization.Name,
        member.SquadLocation.BranchName,
        member.MobileNo,
        member.WhatsappNo,
        member.Email,
        member.OfficeAddress,
        member.OfficePin,
        member.ResidenceAddress,
        member.ResidencePin,
        member.CulturalActivities,
        member.Status,
        member.IsMailingEnabled,
        member.DateJoined,
        member.ExpiryDate,
        member.PhotoUrl,
        member.Remarks,
        member.PaymentTransactions.FirstOrDefault(pt => pt.Status == Shared.Enums.PaymentStatus.Pending && pt.RenewalId == null)?.ToDto(),
        member.RenewalStatus,
        member.Renewals.FirstOrDefault(rn => rn.PaymentTransaction.Status == Shared.Enums.PaymentStatus.Pending)?.Id,
        member.AddressType
    );

    /// <summary>
    /// Carries every transaction, not just a pending one. A missing CreatedBy or UpdatedBy gives an
    /// empty name, while its id is still copied.
    /// </summary>
    public static MemberDetailDto ToDetailDto(this Member member) => new(
        member.Id,
        member.MemberNo,
        member.FullName,
        member.BloodGroup,
        member.MembershipTypeId,
        member.MembershipType.DisplayName,
        member.SquadLocation.SquadId,
        member.SquadLocation.Squad.Name,
        member.SquadLocationId,
        member.SquadLocation.Organization.Name + " - " + member.SquadLocation.BranchName,
        member.SquadLocation.OrganizationId,
        member.SquadLocation.Organization.Name,
        member.SquadLocation.BranchName,
        member.MobileNo,
        member.WhatsappNo,
        member.Email,
        member.OfficeAddress,
        member.OfficePin,
        member.ResidenceAddress,
        member.ResidencePin,
        member.CulturalActivities,
        member.Status,
        member.IsMailingEnabled,
        member.DateJoined,
        member.ExpiryDate,
        member.PhotoUrl,
        member.Remarks,
        member.PaymentTransactions.Select(pt => pt.ToDto()).ToList(),
        member.RenewalStatus,
        member.CreatedById,
        member.CreatedBy == null ? string.Empty : member.CreatedBy.Name,
        member.UpdatedById,
        member.UpdatedBy == null ? string.Empty : member.UpdatedBy.Name,
        member.AddressType);

    /// <summary>
    /// Enums become their member names, the mailing flag becomes Yes or No, and dates use
    /// yyyy-MM-dd; a null ExpiryDate stays null.
    /// </summary>
    public static MemberExcelExportDto ToExcelExportDto(this MemberDto member) => new(
        member.MemberNo,
        member.FullName,
        member.BloodGroup,
        member.MembershipTypeName,
        member.SquadLocationName,
        member.MobileNo,
        member.WhatsappNo,
        member.Email,
        member.OfficeAddress,
        member.OfficePin,
        member.ResidenceAddress,
        member.ResidencePin,
        member.CulturalActivities,
        member.Status.ToString(),
        member.RenewalStatus.ToString(),
        member.IsMailingEnabled
            ? "Yes"
            : "No",
        member.DateJoined.ToString("yyyy-MM-dd"),
        member.ExpiryDate?.ToString("yyyy-MM-dd"),
        member.Remarks
    );

    public static MemberLabelPrintingDto ToMemberLabelPrintingDto(this Member member)
    {
        // Office picks the office fields; any other address type falls back to the residence
        // fields.
        string? communicationAddress = member.AddressType == Shared.Enums.CommunicationAddressType.Office
            ? member.OfficeAddress
            : member.ResidenceAddress;
        string? communicationPin = member.AddressType == Shared.Enums.CommunicationAddressType.Office
            ? member.OfficePin
            : member.ResidencePin;

        DateTime? expiryDate = member.ExpiryDate;

        // Nulls become empty strings. The start period is eleven months before expiry, shown as
        // month and year, so an expiry in March prints April of the previous year.
        return new(
            member.MemberNo,
            member.FullName,
            communicationAddress ?? string.Empty,
            communicationPin ?? string.Empty,
            member.MembershipType.DisplayName,
            expiryDate?.AddMonths(-11).ToString("MMMM yyyy") ?? string.Empty,
            expiryDate?.ToString("MMMM yyyy") ?? string.Empty
        );
    }
}
