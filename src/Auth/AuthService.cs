/*
 * LoginAsync and RefreshAsync both end in IssueTokensAsync. It signs an HMAC-SHA256 JWT carrying
 * the user's id, name, email and roles, and stores a fresh random refresh token on the user.
 * Logout clears the stored token, so a later refresh with it fails. Permission names never go into
 * the token; GetCurrentUserAsync reads them through the permission service. Password reset and
 * change pass UserManager's IdentityResult straight back to the caller.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using MembershipPortal.Application.Auth.Settings;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Mail;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace MembershipPortal.Application.Auth;

/// <summary>
/// Sign-in with a JWT access token and a refresh token kept on the user; each refresh rotates the
/// refresh token. Password reset links are mailed to the address of the account.
/// </summary>
public class AuthService : IAuthService
{
    private readonly UserManager<ApplicationUser> _userManager;
    /// <summary>
    /// Used to find a user by refresh token, which UserManager has no finder for.
    /// </summary>
    private readonly IRepository<ApplicationUser, Guid> _userRepository;
    private readonly IUserPermissionService _userPermissionService;
    private readonly IMailService _mailService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly JwtSettings _jwtSettings;
    private readonly IConfiguration _configuration;

    public AuthService(UserManager<ApplicationUser> userManager, IRepository<ApplicationUser, Guid> userRepository,
        IUserPermissionService userPermissionService, IMailService mailService, IHttpContextAccessor httpContextAccessor,
        IOptions<JwtSettings> jwtSettings, IConfiguration configuration)
    {
        _userManager = userManager;
        _userRepository = userRepository;
        _userPermissionService = userPermissionService;
        _mailService = mailService;
        _httpContextAccessor = httpContextAccessor;
        _jwtSettings = jwtSettings.Value;
        _configuration = configuration;
    }

    public async Task<AuthResultDto?> LoginAsync(string username, string password)
    {
        // The name given may be the user name or the email address.
        var user = await _userManager.FindByNameAsync(username) ?? await _userManager.FindByEmailAsync(username);
        // An unknown user and a wrong password both return null, so the caller cannot tell the two
        // apart.
        if (user is null || !await _userManager.CheckPasswordAsync(user, password))
            return null;

        return await IssueTokensAsync(user);
    }

    public async Task LogoutAsync()
    {
        // The id comes from the NameIdentifier claim of the current request. With no request or no
        // such user, logout does nothing.
        var userId = _httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);
        var user = userId is null ? null : await _userManager.FindByIdAsync(userId);
        if (user is null) return;

        // Only the refresh token is revoked. An access token already issued stays valid until it
        // expires.
        user.RefreshToken = null;
        user.RefreshTokenExpiry = null;
        await _userManager.UpdateAsync(user);
    }

    public async Task<AuthResultDto?> RefreshAsync(string refreshToken)
    {
        // Exact match on the stored token. Each issue replaces that token, so an older one no
        // longer matches.
        var user = await _userRepository.FirstOrDefaultAsync(u => u.RefreshToken == refreshToken);
        // Example: with RefreshTokenExpiryDays set to 7, a token issued at noon UTC on day 1 is
        // accepted until noon on day 8.
        if (user is null || user.RefreshTokenExpiry < DateTime.UtcNow)
            return null;

        return await IssueTokensAsync(user);
    }

    public async Task<UserDto?> GetCurrentUserAsync(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user is null) return null;

        var roles = await _userManager.GetRolesAsync(user);
        // A minimal principal holding only the id claim lets the permission service run outside a
        // request. Its result also contains that id claim, hence the filter on
        // PermissionClaimType.
        var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.Id.ToString())]));
        var permissions = (await _userPermissionService.GetUserPermissionClaimsAsync(principal))
            .Where(c => c.Type == UserPermissionService.PermissionClaimType)
            .Select(c => c.Value)
            .ToList();

        return new UserDto(user.Id, user.UserName ?? string.Empty, user.Email ?? string.Empty, roles, permissions);
    }

    public async Task<bool> SendPasswordResetToken(SendPasswordResetDto sendPasswordResetDto)
    {
        var user = await _userManager.FindByEmailAsync(sendPasswordResetDto.Email);
        // An unknown address returns false and no mail is sent.
        if (user is null) return false;

        var token = await _userManager.GeneratePasswordResetTokenAsync(user);
        // The email and token are escaped because they may contain characters that are special in
        // a query string.
        var link = $"{_configuration["ResetPasswordUrl"]}?email={Uri.EscapeDataString(user.Email!)}&token={Uri.EscapeDataString(token)}";
        await _mailService.SendPasswordResetEmailAsync(user.Email!, user.Name, link);
        return true;
    }

    public async Task<IdentityResult> ResetPassword(ResetPasswordDto resetPasswordDto)
    {
        var user = await _userManager.FindByEmailAsync(resetPasswordDto.Email);
        // An unknown email gets the same InvalidToken error as a bad token.
        if (user is null)
            return IdentityResult.Failed(_userManager.ErrorDescriber.InvalidToken());

        return await _userManager.ResetPasswordAsync(user, resetPasswordDto.Token, resetPasswordDto.NewPassword);
    }

    public async Task<IdentityResult> ChangePassword(ChangePasswordDto changePasswordDto)
    {
        var user = await _userManager.FindByEmailAsync(changePasswordDto.Email);
        // An unknown email is reported as a password mismatch, the same error as a wrong old
        // password.
        if (user is null)
            return IdentityResult.Failed(_userManager.ErrorDescriber.PasswordMismatch());

        return await _userManager.ChangePasswordAsync(user, changePasswordDto.OldPassword, changePasswordDto.NewPassword);
    }

    private async Task<AuthResultDto> IssueTokensAsync(ApplicationUser user)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.UserName ?? string.Empty),
            new(ClaimTypes.Email, user.Email ?? string.Empty)
        };
        // One ClaimTypes.Role claim is added per role, for role checks against the token.
        claims.AddRange((await _userManager.GetRolesAsync(user)).Select(role => new Claim(ClaimTypes.Role, role)));

        // Example: AccessTokenExpiryMinutes of 15 at 10:00 UTC gives an expiry of 10:15, which is
        // also returned to the client.
        var expiresAt = DateTime.UtcNow.AddMinutes(_jwtSettings.AccessTokenExpiryMinutes);
        // The UTF-8 bytes of the key string form the HMAC key, so anything validating these tokens
        // needs the same Key, Issuer and Audience.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_jwtSettings.Key));
        var token = new JwtSecurityToken(_jwtSettings.Issuer, _jwtSettings.Audience, claims, expires: expiresAt,
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));

        // 64 bytes from a cryptographic generator, Base64-encoded to 88 characters. The token is
        // stored as issued so that RefreshAsync can match it.
        user.RefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
        user.RefreshTokenExpiry = DateTime.UtcNow.AddDays(_jwtSettings.RefreshTokenExpiryDays);
        // A user holds only one refresh token, so signing in on a second device makes the first
        // device's refresh token stop matching.
        await _userManager.UpdateAsync(user);

        return new AuthResultDto(new JwtSecurityTokenHandler().WriteToken(token), user.RefreshToken, expiresAt);
    }
}
