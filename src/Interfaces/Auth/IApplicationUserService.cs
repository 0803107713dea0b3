/*
 * Declares user management: a paged user list driven by QueryParameters, one user with roles,
 * creation returning the new Guid, and update by user Guid.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IApplicationUserService
{
    Task<PagedResult<ApplicationUserDto>> GetListAsync(QueryParameters request);
    Task<ApplicationUserWithRolesDto> GetUserWithRolesAsync(Guid userId);
    Task<Guid> CreateAsync(CreateApplicationUserDto request);
    Task<ApplicationUserDto> UpdateAsync(Guid userId, UpdateApplicationUserDto request);
}
