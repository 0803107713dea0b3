namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Represents a permission associated with an application role.
/// </summary>
/// <param name="Id">The unique identifier of the permission.</param>
/// <param name="Name">The name of the permission.</param>
/// <param name="Description">The description of the permission.</param>
public record ApplicationPermissionDto(Guid Id,
    string Name,
    string Description);
