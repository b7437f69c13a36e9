/*
 * The arguments carry a mail address, a plate and a user id; ExecuteAsync looks the plate up,
 * picks one of two localized texts and mails it as plain text.
 */
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Net.Mail;

namespace Peltafen.Compliance.Authorization.Users
{
    public class TaxPlateCheckJobArgs
    {
        public string EmailAddress { get; set; }

        public string TaxPlate { get; set; }

        public long UserId { get; set; }
    }

    /// <summary>
    /// Checks the tax plate a user entered in the profile against the tax authority's register and mails the user the answer.
    /// </summary>
    public class TaxPlateCheckJob : AsyncBackgroundJob<TaxPlateCheckJobArgs>, ITransientDependency
    {
        private readonly ITaxPlateRegistry _taxPlateRegistry;
        private readonly IEmailSender _emailSender;

        public TaxPlateCheckJob(ITaxPlateRegistry taxPlateRegistry, IEmailSender emailSender)
        {
            _taxPlateRegistry = taxPlateRegistry;
            _emailSender = emailSender;
            // Sets the localization source so the L calls below resolve keys against the
            // application's texts.
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }

        public override async Task ExecuteAsync(TaxPlateCheckJobArgs args)
        {
            // Each key itself contains {0}, which is filled with the plate, so plate X yields the
            // registered or not-registered text with X in place; if the registry call throws, no
            // mail is sent.
            var message = await _taxPlateRegistry.IsRegisteredAsync(args.TaxPlate)
                ? L("TaxPlateIsRegistered{0}", args.TaxPlate)
                : L("TaxPlateIsNotRegistered{0}", args.TaxPlate);
            await _emailSender.SendAsync(args.EmailAddress, L("TaxPlateCheck"), message, false);
        }
    }
}
