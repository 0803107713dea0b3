namespace MembershipPortal.Domain.Common.Models;

/// <summary>
/// Paging and filtering of a listing. Filter keys ignore case; an empty ExportColumns list exports
/// every column.
/// </summary>
public class QueryParameters
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public Dictionary<string, string> Filters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<string> ExportColumns { get; set; } = [];
}
