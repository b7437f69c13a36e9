// Stand-in for the SMTP server: each message is written as an .eml file into the folder of the setting App.StandIns.MailFolder.
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Net.Mail;

namespace Peltafen.Compliance.Net
{
    public class PickupFolderEmailSender : EmailSenderBase
    {
        private readonly ISettingManager _settingManager;

        public PickupFolderEmailSender(IEmailSenderConfiguration configuration, ISettingManager settingManager)
            : base(configuration)
        {
            _settingManager = settingManager;
        }

        protected override async Task SendEmailAsync(MailMessage mail)
        {
            using var client = await BuildClientAsync();
            await client.SendMailAsync(mail);
        }

        protected override void SendEmail(MailMessage mail)
        {
            using var client = BuildClientAsync().GetAwaiter().GetResult();
            client.Send(mail);
        }

        protected override void NormalizeMail(MailMessage mail)
        {
            // A fixed sender is set before the base runs, so ABP's default-from setting never
            // applies, unlike ABP's SMTP sender, which fills a missing From from it.
            mail.From ??= new MailAddress("noreply@peltafen.local");
            base.NormalizeMail(mail);
        }

        private async Task<SmtpClient> BuildClientAsync()
        {
            var folder = await _settingManager.GetSettingValueAsync(StandInSettingProvider.MailFolder);
            Directory.CreateDirectory(folder);
            return new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                PickupDirectoryLocation = folder
            };
        }
    }
}
