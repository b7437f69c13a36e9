/*
 * Reads the host's PayPal settings through ISettingManager. Every property fetches its value on
 * each access and the class holds nothing itself, so a changed setting shows up on the next read.
 * The setting names are the ones PaymentSettingProvider gives defaults for.
 */
using Abp.Configuration;
using Abp.Dependency;

namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    /// <summary>
    /// The host's PayPal account, from the settings.
    /// </summary>
    public class PayPalPaymentGatewayConfiguration : ITransientDependency
    {
        public const string IsActiveSetting = "App.Payment.PayPal.IsActive";
        public const string EnvironmentSetting = "App.Payment.PayPal.Environment";
        public const string ClientIdSetting = "App.Payment.PayPal.ClientId";
        public const string SecretKeySetting = "App.Payment.PayPal.SecretKey";
        public const string ConfiguredCurrencySetting = "App.Payment.PayPal.ConfiguredCurrency";
        public const string DemoUsernameSetting = "App.Payment.PayPal.DemoUsername";
        public const string DemoPasswordSetting = "App.Payment.PayPal.DemoPassword";

        /// <summary>
        /// PaymentGatewayStore compares against this exactly: any other value, such as "Live" or
        /// "sandbox", counts as test mode.
        /// </summary>
        public const string LiveEnvironment = "live";

        private readonly ISettingManager _settingManager;

        public PayPalPaymentGatewayConfiguration(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        /// <summary>
        /// Converts the stored text to bool; the provider's default is "true".
        /// </summary>
        public bool IsActive => _settingManager.GetSettingValue<bool>(IsActiveSetting);

        /// <summary>
        /// "sandbox" or "live".
        /// </summary>
        public string Environment => _settingManager.GetSettingValue(EnvironmentSetting);

        public string ClientId => _settingManager.GetSettingValue(ClientIdSetting);

        public string SecretKey => _settingManager.GetSettingValue(SecretKeySetting);

        public string ConfiguredCurrency => _settingManager.GetSettingValue(ConfiguredCurrencySetting);

        public string DemoUsername => _settingManager.GetSettingValue(DemoUsernameSetting);

        public string DemoPassword => _settingManager.GetSettingValue(DemoPasswordSetting);
    }
}
