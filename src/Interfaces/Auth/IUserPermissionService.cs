/*
 * Declares how a ClaimsPrincipal is turned into a sequence of permission claims.
 */
using System.Security.Claims;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IUserPermissionService
{
    Task<IEnumerable<Claim>> GetUserPermissionClaimsAsync(ClaimsPrincipal principal);
}
