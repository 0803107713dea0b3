/*
 * Replaces an authenticated principal with a new one whose single identity holds the claims
 * returned by IUserPermissionService, keeping the original authentication type and name and role
 * claim types.
 */
using System.Security.Claims;
using MembershipPortal.Application.Auth;
using MembershipPortal.Application.Interfaces.Auth;
using Microsoft.AspNetCore.Authentication;

namespace MembershipPortal.Api;

/// <summary>
/// Adds the signed-in user's permission claims, which the authorization policies require.
/// </summary>
public class PermissionClaimsTransformation(IUserPermissionService userPermissionService) : IClaimsTransformation
{
    public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // Anonymous principals, and principals that already carry a permission claim, are returned
        // untouched, so a repeated transformation does not query the service again.
        if (principal.Identity is not ClaimsIdentity { IsAuthenticated: true } identity
            || principal.HasClaim(c => c.Type == UserPermissionService.PermissionClaimType))
            return principal;

        var claims = await userPermissionService.GetUserPermissionClaimsAsync(principal);
        return new ClaimsPrincipal(new ClaimsIdentity(claims, identity.AuthenticationType, identity.NameClaimType, identity.RoleClaimType));
    }
}
