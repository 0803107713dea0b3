/*
 * Carries an account email together with its current and replacement passwords.
 */
namespace MembershipPortal.Application.DTOs
{
    public record ChangePasswordDto(string Email, string OldPassword, string NewPassword);
}
