/*
 * Reads the user id from the NameIdentifier claim, loads that user's role ids, then loads the
 * role-permission rows for those roles with their Permission. The permission names are appended to
 * a copy of the original claims. A principal without a GUID id claim gets its own claims back
 * unchanged.
 */
using System.Security.Claims;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Application.Auth;

/// <summary>
/// Adds one permission claim per permission held by any of the user's roles.
/// </summary>
public class UserPermissionService : IUserPermissionService
{
    /// <summary>
    /// AuthService.GetCurrentUserAsync filters the returned claims on this type.
    /// </summary>
    public const string PermissionClaimType = "permission";

    private readonly IRepository<ApplicationUserRole, Guid> _userRoleRepository;
    private readonly IRepository<ApplicationRolePermission, Guid> _rolePermissionRepository;

    public UserPermissionService(IRepository<ApplicationUserRole, Guid> userRoleRepository,
        IRepository<ApplicationRolePermission, Guid> rolePermissionRepository)
    {
        _userRoleRepository = userRoleRepository;
        _rolePermissionRepository = rolePermissionRepository;
    }

    public async Task<IEnumerable<Claim>> GetUserPermissionClaimsAsync(ClaimsPrincipal principal)
    {
        var claims = principal.Claims.ToList();
        if (!Guid.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var userId))
            return claims;

        // Two queries run: roles first, then permissions. A user with no roles gets an empty
        // roleIds list and so no permission claims.
        var roleIds = (await _userRoleRepository.FindAsync(ur => ur.UserId == userId)).Select(ur => ur.RoleId).ToList();
        var rolePermissions = await _rolePermissionRepository.FindWithIncludesAsync(rp => roleIds.Contains(rp.RoleId), rp => rp.Permission);

        // Distinct by name, so a permission granted by two roles yields a single claim.
        claims.AddRange(rolePermissions.Select(rp => rp.Permission.Name).Distinct()
            .Select(name => new Claim(PermissionClaimType, name)));
        return claims;
    }
}
