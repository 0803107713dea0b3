/*
 * Declares the authentication flow. Login and refresh return a nullable result, the reset-token
 * request reports a bool, and password reset and change report through ASP.NET Core Identity's
 * IdentityResult.
 */
using MembershipPortal.Application.DTOs;
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Application.Interfaces.Auth;

public interface IAuthService
{
    Task<AuthResultDto?> LoginAsync(string username, string password);
    Task LogoutAsync();
    Task<AuthResultDto?> RefreshAsync(string refreshToken);
    Task<UserDto?> GetCurrentUserAsync(Guid userId);

    Task<bool> SendPasswordResetToken(SendPasswordResetDto sendPasswordResetDto);

    Task<IdentityResult> ResetPassword(ResetPasswordDto resetPasswordDto);

    Task<IdentityResult> ChangePassword(ChangePasswordDto changePasswordDto);
}
