/*
 * Declares sending a password reset email to one address, with expiryHours defaulting to 24.
 */
namespace MembershipPortal.Application.Interfaces.Mail;

public interface IMailService
{
    Task SendPasswordResetEmailAsync(
        string toEmail,
        string userName,
        string resetLink,
        int expiryHours = 24);
}
