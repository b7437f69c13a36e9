using Abp.Configuration;
using Abp.Dependency;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    /// <summary>
    /// The host's Stripe account, from the settings.
    /// </summary>
    public class StripePaymentGatewayConfiguration : ITransientDependency
    {
        public const string IsActiveSetting = "App.Payment.Stripe.IsActive";
        public const string PublishableKeySetting = "App.Payment.Stripe.PublishableKey";
        public const string SecretKeySetting = "App.Payment.Stripe.SecretKey";
        public const string SuccessUrlSetting = "App.Payment.Stripe.SuccessUrl";
        public const string CancelUrlSetting = "App.Payment.Stripe.CancelUrl";

        private readonly ISettingManager _settingManager;

        public StripePaymentGatewayConfiguration(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        public bool IsActive => _settingManager.GetSettingValue<bool>(IsActiveSetting);

        public string PublishableKey => _settingManager.GetSettingValue(PublishableKeySetting);

        public string SecretKey => _settingManager.GetSettingValue(SecretKeySetting);

        /// <summary>
        /// Where Stripe sends the buyer back to after paying, and after giving up.
        /// </summary>
        public string SuccessUrl => _settingManager.GetSettingValue(SuccessUrlSetting);

        public string CancelUrl => _settingManager.GetSettingValue(CancelUrlSetting);

        /// <summary>
        /// Stripe's test keys start with sk_test_; without a key nothing real can be charged.
        /// </summary>
        public bool IsTestMode => string.IsNullOrEmpty(SecretKey) || SecretKey.StartsWith("sk_test_");
    }
}
