/*
 * Holds the default sender and an SMTP block for editing email settings. Smtp stays null unless a
 * caller sets it, and nothing here checks values, so Port accepts any int.
 */
namespace Peltafen.Compliance.Configuration.Dto
{
    public class EmailSettingsEditDto
    {
        public string DefaultFromAddress { get; set; }

        public string DefaultFromDisplayName { get; set; }

        public SmtpSettingsEditDto Smtp { get; set; }
    }

    public class SmtpSettingsEditDto
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public bool EnableSsl { get; set; }

        public bool UseDefaultCredentials { get; set; }
    }
}
