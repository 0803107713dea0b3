/*
 * Positional records carry authentication and account data: user creation and update, login and
 * token refresh, issued tokens with expiry, user profiles and password reset.
 */
using System;
using System.Collections.Generic;

namespace MembershipPortal.Application.DTOs
{
    /// <summary>
    /// Record equality compares the Roles list by reference, so two requests with identical roles
    /// are unequal unless they share one list instance.
    /// </summary>
    public record CreateApplicationUserDto(string Email, string Password, string Name, List<string> Roles);
    public record UpdateApplicationUserDto(string UserName, string Email, string Name, List<string> Roles);
    public record AuthResultDto(string AccessToken, string RefreshToken, DateTime ExpiresAt);
    public record UserDto(Guid Id, string UserName, string Email, IList<string> Roles, IList<string> Permissions);
    public record LoginRequestDto(string UserName, string Password);
    public record RefreshRequestDto(string RefreshToken);
    public record SendPasswordResetDto(string Email);
    public record ResetPasswordDto(string Email, string Token, string NewPassword);
}
