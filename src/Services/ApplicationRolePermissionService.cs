/*
 * Manages the links between roles and permissions. It reads a role's permissions together with
 * their names, inserts a batch of links, and reconciles a role's links against a list of allowed
 * permission ids. Writes go through the repositories and are committed with SaveChangesAsync on
 * the shared unit of work. ApplicationRoleService calls into it after saving a role.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Application.Services;

public class ApplicationRolePermissionService : IApplicationRolePermissionService
{
    private readonly IRepository<ApplicationPermission, Guid> _applicationPermissionRepository;
    private readonly IRepository<ApplicationRolePermission, Guid> _applicationRolePermissionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ApplicationRolePermissionService(
        IRepository<ApplicationRolePermission, Guid> applicationRolePermissionRepository,
        IRepository<ApplicationPermission, Guid> applicationPermissionRepository,
        IUnitOfWork unitOfWork)
    {
        _applicationRolePermissionRepository = applicationRolePermissionRepository;
        _applicationPermissionRepository = applicationPermissionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<RolesPermissionDto>> GetPermissionByRoleIdAsync(Guid roleId)
    {
        // Loads the Permission navigation with each link so its Name can be read when building the
        // DTO.
        var allData = await _applicationRolePermissionRepository.FindWithIncludesAsync(e => e.RoleId == roleId, e => e.Permission);
        return [.. allData.Select(e => new RolesPermissionDto(e.PermissionId, e.Permission.Name))];
    }

    public async Task CreateManyAsync(List<ApplicationRolePermissionDto> request)
    {
        // Each DTO becomes one link entity; duplicate pairs in the request are not filtered here.
        var rolePermissions = request.Select(permission => new ApplicationRolePermission(permission.RoleId, permission.PermissionId)).ToList();

        await _applicationRolePermissionRepository.AddRangeAsync(rolePermissions);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task UpdateRolePermissionAsync(Guid roleId, List<Guid> allowedPermissions)
    {
        // Only ids that match an existing permission survive this lookup, so unknown ids in
        // allowedPermissions never become additions.
        var permissions = await _applicationPermissionRepository.FindAsync(e => allowedPermissions.Contains(e.Id));

        var rolePermissions = permissions.Select(e => new ApplicationRolePermission(roleId, e.Id)).ToList();

        var existingPermissions = await GetByRoleIdAsync(roleId);
        // Removal is checked against the raw id list, while additions come from the filtered
        // lookup; e.g. existing {A,B} with allowed {B,C} removes A and adds C, and an empty
        // allowed list removes every link.
        var toRemove = existingPermissions.Where(e => !allowedPermissions.Contains(e.PermissionId)).ToList();
        var toAdd = rolePermissions.Where(e => !existingPermissions.Any(i => i.PermissionId == e.PermissionId)).ToList();

        if (toRemove.Any())
        {
            _applicationRolePermissionRepository.RemoveRange(toRemove);
            await _unitOfWork.SaveChangesAsync();
        }

        if (toAdd.Any())
        {
            await _applicationRolePermissionRepository.AddRangeAsync(toAdd);
            await _unitOfWork.SaveChangesAsync();
        }
    }

    public async Task<List<ApplicationRolePermission>> GetByRoleIdAsync(Guid roleId)
    {
        // Returns the link entities themselves rather than DTOs, so UpdateRolePermissionAsync can
        // pass them straight to RemoveRange.
        return (List<ApplicationRolePermission>)await _applicationRolePermissionRepository.FindAsync(e => e.RoleId == roleId);
    }
}
