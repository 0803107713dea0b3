/*
 * Moves members between an Excel workbook and the member service, using the property names of
 * MemberExcelExportDto as header text in both directions. Import maps header text to column
 * numbers once and loads membership types and squad locations once. It then turns each later row
 * into a CreateMemberDto through ToCreateMemberDto and a per-row Read function, and collects an
 * error message for each row that fails. Export converts queried members to the export DTO and
 * writes the chosen properties by reflection into a new sheet, returning the saved workbook as
 * bytes.
 */
using System.Globalization;
using ClosedXML.Excel;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.Services;

/// <summary>
/// Member workbooks. Both directions use the property names of MemberExcelExportDto as the header
/// row; import reads the columns by those names in any order.
/// </summary>
public class ExcelService : IExcelService
{
    private readonly IMemberRepository _memberRepository;
    private readonly IMemberService _memberService;
    private readonly IRepository<MembershipType, int> _membershipTypeRepository;
    private readonly IRepository<SquadLocation, Guid> _squadLocationRepository;

    public ExcelService(IMemberRepository memberRepository, IMemberService memberService,
        IRepository<MembershipType, int> membershipTypeRepository, IRepository<SquadLocation, Guid> squadLocationRepository)
    {
        _memberRepository = memberRepository;
        _memberService = memberService;
        _membershipTypeRepository = membershipTypeRepository;
        _squadLocationRepository = squadLocationRepository;
    }

    public async Task<ImportResultDto> ImportMembersFromExcelAsync(Stream excelStream, Guid importedBy)
    {
        using var workbook = new XLWorkbook(excelStream);
        var sheet = workbook.Worksheet(1);
        // Header text is trimmed and matched ignoring case, so a header of "fullname " finds
        // FullName. If two headers are equal after trimming and case folding, ToDictionary throws
        // before any row is read, and the whole import fails rather than a single row.
        var columns = sheet.Row(1).CellsUsed()
            .ToDictionary(c => c.GetString().Trim(), c => c.Address.ColumnNumber, StringComparer.OrdinalIgnoreCase);

        // Both lookup lists are read once per import and searched in memory for every row.
        var membershipTypes = (await _membershipTypeRepository.GetAllAsync()).ToList();
        // Organization is loaded with each location for the projection to SquadLocationListDto,
        // whose DisplayName is what the squad location cell must equal.
        var squadLocations = (await _squadLocationRepository.GetAllWithIncludesAsync(l => l.Organization))
            .Select(l => l.ToSquadLocationListDto()).ToList();

        // RowsUsed skips wholly empty rows, so they are neither counted nor reported. Row numbers
        // stay the sheet's own, which is what the error messages quote.
        var rows = sheet.RowsUsed().Where(r => r.RowNumber() > 1).ToList();
        var errors = new List<string>();
        foreach (var row in rows)
        {
            // Returns the trimmed cell text, or null when the sheet has no such header or the cell
            // is blank, so a missing column and an empty cell are treated alike.
            string? Read(string column) =>
                columns.TryGetValue(column, out var number) && row.Cell(number).GetString().Trim() is { Length: > 0 } text ? text : null;

            try
            {
                await _memberService.CreateMemberAsync(ToCreateMemberDto(Read, membershipTypes, squadLocations), importedBy);
            }
            catch (Exception ex)
            {
                // A failed row is reported and the import goes on with the next one.
                errors.Add($"Row {row.RowNumber()}: {ex.Message}");
            }
        }

        // For example, 10 data rows with 2 failures give 10 total, 8 imported and 2 failed, with
        // messages such as "Row 5: Full name is required."
        return new ImportResultDto(rows.Count, rows.Count - errors.Count, errors.Count, errors);
    }

    public Task<byte[]> ExportMembersToExcelAsync(QueryParameters parameters)
    {
        var members = _memberRepository.GetMembersAsync(parameters).AsEnumerable()
            .Select(m => m.ToDto().ToExcelExportDto())
            .ToList();

        // Only the requested columns, in the requested order; none requested means all of them.
        var properties = typeof(MemberExcelExportDto).GetProperties();
        // Requested names are matched to properties ignoring case and kept in request order, and a
        // name matching no property becomes null and is dropped by OfType. For example, ["email",
        // "FullName"] yields the Email column and then the FullName column.
        var exported = parameters.ExportColumns.Count == 0
            ? properties
            : parameters.ExportColumns
                .Select(name => properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                .OfType<System.Reflection.PropertyInfo>()
                .ToArray();

        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Members");
        for (var column = 0; column < exported.Length; column++)
        {
            // The header is the property's own name, not the requested spelling, so the headers of
            // an exported file match what import looks up. Data starts on sheet row 2.
            sheet.Cell(1, column + 1).Value = exported[column].Name;
            for (var row = 0; row < members.Count; row++)
                sheet.Cell(row + 2, column + 1).Value = exported[column].GetValue(members[row]) as string ?? string.Empty;
        }

        using var stream = new MemoryStream();
        // The workbook is saved into memory and copied out with ToArray. Nothing is awaited, so
        // the result is wrapped in a completed task.
        workbook.SaveAs(stream);
        return Task.FromResult(stream.ToArray());
    }

    private static CreateMemberDto ToCreateMemberDto(Func<string, string?> read, List<MembershipType> membershipTypes,
        List<SquadLocationListDto> squadLocations)
    {
        // A missing full name or date joined throws, and the import loop reports it as that row's
        // error.
        var fullName = read(nameof(MemberExcelExportDto.FullName))
            ?? throw new InvalidOperationException("Full name is required.");

        var typeName = read(nameof(MemberExcelExportDto.MembershipTypeName));
        // A type matches when either its DisplayName or its Name equals the cell text, ignoring
        // case. The first match in repository order wins.
        var membershipType = membershipTypes.FirstOrDefault(t =>
                string.Equals(t.DisplayName, typeName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Membership type '{typeName}' not found.");

        var locationName = read(nameof(MemberExcelExportDto.SquadLocationName));
        var squadLocation = squadLocations.FirstOrDefault(l =>
                string.Equals(l.DisplayName, locationName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Squad location '{locationName}' not found.");

        var dateJoined = read(nameof(MemberExcelExportDto.DateJoined))
            ?? throw new InvalidOperationException("Date joined is required.");
        // Expiry date is optional. When it is present, it is parsed with the invariant culture
        // like date joined, and a malformed value fails the row.
        var expiryDate = read(nameof(MemberExcelExportDto.ExpiryDate));
        // Status is parsed as a MemberStatus name ignoring case, and an unknown value throws. An
        // empty status gives the enum's default.
        var status = read(nameof(MemberExcelExportDto.Status));

        // MemberNo and MobileNo become empty strings when absent, while other optional text stays
        // null. Mailing is enabled only when the cell reads Yes in any case.
        return new CreateMemberDto(
            read(nameof(MemberExcelExportDto.MemberNo)) ?? string.Empty,
            fullName,
            read(nameof(MemberExcelExportDto.BloodGroup)),
            membershipType.Id,
            squadLocation.SquadLocationId,
            read(nameof(MemberExcelExportDto.MobileNo)) ?? string.Empty,
            read(nameof(MemberExcelExportDto.WhatsappNo)),
            read(nameof(MemberExcelExportDto.Email)),
            read(nameof(MemberExcelExportDto.OfficeAddress)),
            read(nameof(MemberExcelExportDto.OfficePin)),
            read(nameof(MemberExcelExportDto.ResidenceAddress)),
            read(nameof(MemberExcelExportDto.ResidencePin)),
            read(nameof(MemberExcelExportDto.CulturalActivities)),
            status is null ? default : Enum.Parse<MemberStatus>(status, true),
            string.Equals(read(nameof(MemberExcelExportDto.IsMailingEnabled)), "Yes", StringComparison.OrdinalIgnoreCase),
            DateTime.Parse(dateJoined, CultureInfo.InvariantCulture),
            expiryDate is null ? null : DateTime.Parse(expiryDate, CultureInfo.InvariantCulture),
            null,
            read(nameof(MemberExcelExportDto.Remarks)),
            default,
            null);
    }
}
