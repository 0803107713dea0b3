/*
 * Holds SMTP connection and sender settings; the strings default to empty and Port to zero until
 * they are bound or set.
 */
namespace MembershipPortal.Application.Mail.Settings
{
    public class SmtpSettings
    {
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string FromEmail { get; set; } = string.Empty;
    }
}
