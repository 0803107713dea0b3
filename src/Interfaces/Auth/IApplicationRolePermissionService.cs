/*
 * Declares operations to read a role's permissions, add role-permission links in bulk, and update
 * a role from a list of permission Guids.
 */
using MembershipPortal.Application.DTOs;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IApplicationRolePermissionService
{
    Task<List<RolesPermissionDto>> GetPermissionByRoleIdAsync(Guid roleId);
    
    Task CreateManyAsync(List<ApplicationRolePermissionDto> request);
    Task UpdateRolePermissionAsync(Guid roleId, List<Guid> allowedPermissions);
}
