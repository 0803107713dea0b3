/*
 * Round-trips the member spreadsheet. Three members are created in a new squad and exported with
 * and without a column list, and then an export is edited and posted back as an import. Sheets are
 * compared as grids of strings, header row first, in the order of member creation that the export
 * returns.
 */
using ClosedXML.Excel;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Tests;

public class ExcelTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Ann keeps the defaults, Ben has mailing off and Cy has no expiry date, so each cell format
    /// under test appears once.
    /// </summary>
    private static async Task<(MembershipTypeDto Type, SquadDetailDto Squad)> CreateThreeMembersAsync(HttpClient admin)
    {
        var (type, squad) = await CreateMemberSetupAsync(admin);
        await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Ann") with { MemberNo = "X1" });
        await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Ben") with { MemberNo = "X2", IsMailingEnabled = false });
        await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Cy") with { MemberNo = "X3", ExpiryDate = null });
        return (type, squad);
    }

    private static async Task<XLWorkbook> ExportAsync(HttpClient admin, string query) =>
        new(new MemoryStream(await admin.GetByteArrayAsync("/api/members/export?" + query)));

    /// <summary>
    /// Every used row is cut to the sheet's last used column, so blank cells come back as "" and
    /// all rows have the same length.
    /// </summary>
    private static string[][] Cells(IXLWorksheet sheet) =>
        [.. sheet.RowsUsed().Select(r => r.Cells(1, sheet.LastColumnUsed()!.ColumnNumber()).Select(c => c.GetString()).ToArray())];

    [Fact]
    public async Task Export_holds_the_filtered_members_in_the_chosen_columns()
    {
        var admin = await AdminAsync();
        var (type, squad) = await CreateThreeMembersAsync(admin);

        // Columns follow the order in the query; booleans read Yes or No, dates read yyyy-MM-dd,
        // and a null expiry gives an empty cell.
        using var chosen = await ExportAsync(admin, $"squadId={squad.Id}&columns=MemberNo,FullName,IsMailingEnabled,DateJoined,ExpiryDate");
        Assert.Equal([
            ["MemberNo", "FullName", "IsMailingEnabled", "DateJoined", "ExpiryDate"],
            ["X1", "Ann", "Yes", "2024-01-15", "2099-03-31"],
            ["X2", "Ben", "No", "2024-01-15", "2099-03-31"],
            ["X3", "Cy", "Yes", "2024-01-15", ""]
        ], Cells(chosen.Worksheet(1)));

        using var all = await ExportAsync(admin, $"squadId={squad.Id}");
        var cells = Cells(all.Worksheet(1));
        Assert.Equal(typeof(MemberExcelExportDto).GetProperties().Select(p => p.Name), cells[0]);
        // Row index 3 is Cy: the fourth column holds the type's display name, and the fifteenth
        // reads Lifetime because Cy has no expiry.
        Assert.Equal((type.DisplayName, "Lifetime"), (cells[3][3], cells[3][14]));
    }

    [Fact]
    public async Task Import_creates_the_good_rows_and_reports_each_failed_row()
    {
        var admin = await AdminAsync();
        var (_, squad) = await CreateThreeMembersAsync(admin);
        using var workbook = await ExportAsync(admin, $"squadId={squad.Id}");
        var sheet = workbook.Worksheet(1);
        // Row 3 is Ben's, after the header and Ann, and column 4 is the membership type, so only
        // that row should fail.
        sheet.Cell(3, 4).Value = "No such type";
        using var file = new MemoryStream();
        workbook.SaveAs(file);

        var form = new MultipartFormDataContent { { new ByteArrayContent(file.ToArray()), "file", "members.xlsx" } };
        var result = await ReadAsync<ImportResultDto>(await admin.PostAsync("/api/members/import", form));

        Assert.Equal((3, 2, 1), (result.TotalRows, result.SuccessfulImports, result.FailedImports));
        Assert.StartsWith("Row 3: Membership type 'No such type'", result.Errors.Single());
        var members = (await GetAsync<PagedResult<MemberDto>>(admin, $"/api/members?squadId={squad.Id}")).Items;
        // Ann and Cy now appear twice, because the import added them to the same squad, while
        // Ben's failed row leaves one Ben; the imported Cy keeps a null expiry.
        Assert.Equal(["Ann", "Ann", "Ben", "Cy", "Cy"], members.Select(m => m.FullName).Order());
        Assert.All(members.Where(m => m.FullName == "Cy"), m => Assert.Null(m.ExpiryDate));
    }
}
