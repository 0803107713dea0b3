/*
 * Declares role management: fetching one role with its permissions, listing roles, and creating,
 * updating and deleting roles by Guid, where creation returns only the new Guid.
 */
using MembershipPortal.Application.DTOs;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IApplicationRoleService
{
    Task<ApplicationRoleWithPermissionDto> GetAsync(Guid id);
    Task<List<ApplicationRoleDto>> GetAllAsync();
    Task<Guid> CreateAsync(CreateApplicationRoleDto request);
    Task<ApplicationRoleDto> UpdateAsync(Guid id, UpdateApplicationRoleDto request);
    Task DeleteAsync(Guid id);
}
