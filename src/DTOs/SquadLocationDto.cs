namespace MembershipPortal.Application.DTOs;

/// <summary>
/// SquadLocation response DTO
/// </summary>
public record SquadLocationDto(
    Guid Id,
    int OrganizationId,
    string BranchName
);

/// <summary>
/// Create SquadLocation DTO 
/// </summary>
public record CreateSquadLocationDto(
    int OrganizationId,
    string BranchName
);

/// <summary>
/// Update SquadLocation DTO - Id must be in URL, not body
/// </summary>
public record UpdateSquadLocationDto(
    Guid? Id,  // Made nullable so JSON deserialization doesn't fail if not provided
    int OrganizationId,
    string BranchName
);

/// <summary>
/// SquadLocation detail response DTO
/// </summary>
public record SquadLocationDetailDto(
    Guid Id,
    int OrganizationId,
    string OrganizationCode,
    string OrganizationName,
    string BranchName
);

/// <summary>
/// Squad Location List DTO (flattened structure for frontend)
/// Used for dropdown lists and selection
/// </summary>
public class SquadLocationListDto
{
    /// <summary>
    /// DisplayName, SquadCode and SquadName are flattened for dropdowns; SquadCode and SquadName
    /// carry the same values as OrganizationCode and OrganizationName.
    /// </summary>
    public Guid SquadLocationId { get; set; }
    /// <summary>
    /// Every string defaults to empty rather than null, so a list item left unfilled still binds
    /// cleanly in a dropdown.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty; // Combined name for display
    public string SquadCode { get; set; } = string.Empty; // Organization.Code
    public string SquadName { get; set; } = string.Empty; // Organization.Name
    public string OrganizationCode { get; set; } = string.Empty;
    public string OrganizationName { get; set; } = string.Empty;
    public string BranchName { get; set; } = string.Empty;
}
