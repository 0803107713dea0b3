/*
 * An Identity user with a Guid key, a display name, and a stored refresh token with its expiry.
 */
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Domain.Entities.Auth;

public class ApplicationUser : IdentityUser<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public DateTime? RefreshTokenExpiry { get; set; }
}
