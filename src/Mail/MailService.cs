/*
 * Builds a plain-text password reset message and sends it over an SMTP connection opened for each
 * call. Host, port, sender and credentials come from the SmtpSettings options, which the
 * constructor reads once.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MembershipPortal.Application.Interfaces.Mail;
using MembershipPortal.Application.Mail.Settings;
using Microsoft.Extensions.Options;
using MimeKit;

namespace MembershipPortal.Application.Mail;

/// <summary>
/// Sends mail through the configured SMTP server; it signs in only when a user name is set.
/// </summary>
public class MailService : IMailService
{
    private readonly SmtpSettings _smtpSettings;

    public MailService(IOptions<SmtpSettings> smtpSettings)
    {
        _smtpSettings = smtpSettings.Value;
    }

    /// <summary>
    /// The link and the expiry hours are only written into the text; this method does not check or
    /// enforce the expiry.
    /// </summary>
    public async Task SendPasswordResetEmailAsync(string toEmail, string userName, string resetLink, int expiryHours = 24)
    {
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(_smtpSettings.FromEmail));
        message.To.Add(new MailboxAddress(userName, toEmail));
        message.Subject = "Reset your password";
        message.Body = new TextPart("plain")
        {
            Text = $"Hello {userName},\n\nOpen this link to choose a new password:\n{resetLink}\n\nThe link expires in {expiryHours} hours.\n"
        };

        using var client = new SmtpClient();
        // Auto lets MailKit choose implicit TLS or STARTTLS based on the port and on what the
        // server offers.
        await client.ConnectAsync(_smtpSettings.Host, _smtpSettings.Port, SecureSocketOptions.Auto);
        if (!string.IsNullOrEmpty(_smtpSettings.UserName))
            await client.AuthenticateAsync(_smtpSettings.UserName, _smtpSettings.Password);
        await client.SendAsync(message);
        // Passing true sends QUIT before closing, which the test SmtpSink answers with 221.
        await client.DisconnectAsync(true);
    }
}
