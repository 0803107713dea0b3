/*
 * Mutable JWT settings holder; the strings default to empty and both token lifetimes default to
 * zero until they are set.
 */
namespace MembershipPortal.Application.Auth.Settings;

public class JwtSettings
{
    public string Key { get; set; } = string.Empty;
    public string Issuer { get; set; } = string.Empty;
    public string Audience { get; set; } = string.Empty;
    public int AccessTokenExpiryMinutes { get; set; }
    public int RefreshTokenExpiryDays { get; set; }
}
