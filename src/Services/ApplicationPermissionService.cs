/*
 * Reads every application permission through the generic repository and maps each entity to a DTO
 * with the ToDto extension; there is no write path.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Application.Services;

public class ApplicationPermissionService(
    IRepository<ApplicationPermission, Guid> applicationPermissionRepository) : IApplicationPermissionService
{
    private readonly IRepository<ApplicationPermission, Guid> _applicationPermissionRepository = applicationPermissionRepository;

    public async Task<List<ApplicationPermissionDto>> GetAllAsync()
    {
        var allData = await _applicationPermissionRepository.GetAllAsync();
        // The collection expression copies the mapped sequence into a new List, so an empty table
        // gives an empty list.
        return [.. allData.Select(e => e.ToDto())];
    }
}
