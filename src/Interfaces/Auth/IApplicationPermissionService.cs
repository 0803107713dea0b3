/*
 * Declares a read-only contract that returns application permissions as a list of DTOs.
 */
using MembershipPortal.Application.DTOs;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IApplicationPermissionService
{
    Task<List<ApplicationPermissionDto>> GetAllAsync();
}
