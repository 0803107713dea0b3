namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Data transfer object representing an application role.
/// </summary>
/// <param name="Id">The unique identifier of the role.</param>
/// <param name="Name">The name of the role.</param>
/// <param name="NormalizedName">The normalized name of the role for case-insensitive operations.</param>
/// <param name="Description">The description of the role.</param>
/// <param name="ConcurrencyStamp">The concurrency stamp for optimistic concurrency control.</param>
public record ApplicationRoleDto(Guid Id,
    string Name,
    string NormalizedName,
    string Description,
    string ConcurrencyStamp);

/// <summary>
/// Data transfer object for creating a new application role.
/// </summary>
/// <param name="Name">The name of the role to create.</param>
/// <param name="Description">The description of the role to create.</param>
/// <param name="AllowedPermissions">The list of permission identifiers to assign to the role.</param>
public record CreateApplicationRoleDto(string Name,
    string Description,
    List<Guid> AllowedPermissions);
