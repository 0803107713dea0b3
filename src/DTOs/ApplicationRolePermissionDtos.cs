/*
 * Positional records for roles and their permissions: an update input that lists permission ids, a
 * read shape that embeds permission id and name pairs, and a role-to-permission link.
 */
namespace MembershipPortal.Application.DTOs;

public record UpdateApplicationRoleDto (

    string Name,
    string? Description,
    string ConcurrencyStamp,
    List<Guid> AllowedPermissions
);

public record ApplicationRoleWithPermissionDto(
    Guid Id,
    string Name,
    string? NormalizedName,
    string? Description,
    string? ConcurrencyStamp,
    List<RolesPermissionDto> Permission
);

public record ApplicationRolePermissionDto(
    Guid RoleId,
    Guid PermissionId
    );

public record RolesPermissionDto(
    Guid PermissionId,
    string PermissionName
);
