/*
 * Positional record holding row counts and error messages from an import.
 */
using System.Collections.Generic;

namespace MembershipPortal.Application.DTOs
{
    public record ImportResultDto(
        int TotalRows,
        int SuccessfulImports,
        int FailedImports,
        IEnumerable<string> Errors
    );
}
