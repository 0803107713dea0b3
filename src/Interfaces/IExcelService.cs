using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

/// <summary>
/// Service for handling Excel import and export operations
/// </summary>
public interface IExcelService
{
    /// <summary>
    /// Import members from Excel file with column mapping
    /// </summary>
    /// <param name="excelStream">Excel file stream</param>
    /// <param name="importedBy">User ID who is importing (for audit)</param>
    /// <returns>Import result with success/failure counts and errors</returns>
    Task<ImportResultDto> ImportMembersFromExcelAsync(Stream excelStream, Guid importedBy);
    
    /// <summary>
    /// Export members to Excel file with filtering and selected columns
    /// </summary>
    /// <param name="parameters">Query parameters (filtering, export columns)</param>
    /// <returns>Excel file byte array</returns>
    Task<byte[]> ExportMembersToExcelAsync(QueryParameters parameters);
}
