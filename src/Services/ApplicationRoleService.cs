/*
 * Provides create, read, update and delete for application roles and hands the role-permission
 * links to IApplicationRolePermissionService. Creating saves the role first and then links the
 * requested permissions by the role's Id. Updating checks the concurrency stamp, applies a
 * non-blank name and description, saves, and then reconciles permissions. A missing role raises a
 * plain Exception.
 */
using System.Data;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Application.Services;

public class ApplicationRoleService : IApplicationRoleService
{
    private readonly IRepository<ApplicationPermission, Guid> _applicationPermissionRepository;
    private readonly IApplicationRolePermissionService _applicationRolePermissionService;
    private readonly IRepository<ApplicationRole, Guid> _applicationRoleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ApplicationRoleService(IRepository<ApplicationRole, Guid> applicationRoleRepository, IUnitOfWork unitOfWork,
        IRepository<ApplicationPermission, Guid> applicationPermissionRepository, IApplicationRolePermissionService applicationRolePermissionService)
    {
        _applicationRoleRepository = applicationRoleRepository;
        _unitOfWork = unitOfWork;
        _applicationPermissionRepository = applicationPermissionRepository;
        _applicationRolePermissionService = applicationRolePermissionService;
    }

    public async Task<List<ApplicationRoleDto>> GetAllAsync()
    {
        var allData = await _applicationRoleRepository.GetAllAsync();
        return [.. allData.Select(e => e.ToDto())];
    }

    public async Task<ApplicationRoleWithPermissionDto> GetAsync(Guid id)
    {
        // Throws when no role has this id; otherwise the permissions are fetched separately and
        // attached through the ToDto overload.
        var role = await _applicationRoleRepository.FirstOrDefaultAsync(e => e.Id == id) ?? throw new Exception("Application Role not found");

        var rolePermission = await _applicationRolePermissionService.GetPermissionByRoleIdAsync(id);
        return role.ToDto(rolePermission);
    }

    public async Task<Guid> CreateAsync(CreateApplicationRoleDto request)
    {
        var role = new ApplicationRole(request.Name, request.Description);

        await _applicationRoleRepository.AddAsync(role);
        // The role is committed before any permission links are created from its Id, and the link
        // insert is a separate save.
        await _unitOfWork.SaveChangesAsync();

        await CreateRolePermissionAsync(role.Id, request.AllowedPermissions);

        return role.Id;
    }

    public async Task<ApplicationRoleDto> UpdateAsync(Guid id, UpdateApplicationRoleDto request)
    {
        var role = await _applicationRoleRepository.FirstOrDefaultAsync(e => e.Id == id) ?? throw new Exception("Application Role not found");

        // A stamp that differs from the stored one means the request was built from an older read,
        // so the update is rejected with DBConcurrencyException.
        if (request.ConcurrencyStamp != role.ConcurrencyStamp)
            throw new DBConcurrencyException();

        // Blank or whitespace values leave the current name or description unchanged, so these
        // fields cannot be cleared through this method.
        if (!string.IsNullOrWhiteSpace(request.Name))
            role.SetName(request.Name);

        if (!string.IsNullOrWhiteSpace(request.Description))
            role.SetDescription(request.Description);

        _applicationRoleRepository.Update(role);
        await _unitOfWork.SaveChangesAsync();

        // Runs after the role save; an empty AllowedPermissions list removes every existing link
        // for the role.
        await _applicationRolePermissionService.UpdateRolePermissionAsync(id, request.AllowedPermissions);

        return role.ToDto();
    }

    public async Task DeleteAsync(Guid id)
    {
        var role = await _applicationRoleRepository.FirstOrDefaultAsync(e => e.Id == id) ?? throw new Exception("Application Role not found");

        _applicationRoleRepository.Remove(role);
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task CreateRolePermissionAsync(Guid roleId, List<Guid> allowedPermissions)
    {
        // An empty list skips both the permission lookup and the insert.
        if (allowedPermissions.Count <= 0)
            return;

        // Ids with no matching permission are dropped, so only existing permissions are linked.
        var data = await _applicationPermissionRepository.FindAsync(e => allowedPermissions.Contains(e.Id));
        var dto = data.Select(e => new ApplicationRolePermissionDto(roleId, e.Id)).ToList();
        await _applicationRolePermissionService.CreateManyAsync(dto);
    }
}
