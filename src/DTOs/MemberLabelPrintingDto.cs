namespace MembershipPortal.Application.DTOs;

/// <summary>
/// One mailing label: the communication address and pin chosen by the member's address type, and
/// the membership period as month-year strings.
/// </summary>
public record MemberLabelPrintingDto(
    string MemberNo,
    string FullName,
    string CommunicationAddress,
    string CommunicationPin,
    string MembershipTypeName,
    string PeriodFrom,
    string PeriodTo);
