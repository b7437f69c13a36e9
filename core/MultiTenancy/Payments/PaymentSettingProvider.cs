/*
 * Declares each payment setting with its default, so ABP knows the names that the gateway
 * configuration classes read. Both gateways start active, PayPal starts in the sandbox environment
 * with USD as its currency, and the keys, URLs and demo login start empty.
 */
using System.Collections.Generic;
using Abp.Configuration;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    /// <summary>
    /// The host's accounts at the payment gateways.
    /// </summary>
    public class PaymentSettingProvider : SettingProvider
    {
        /// <summary>
        /// Each name comes from the configuration class that reads it, so renaming a constant there
        /// moves the setting and its default together; a value already stored under the old name
        /// would then no longer be read.
        /// </summary>
        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            return new[]
            {
                new SettingDefinition(StripePaymentGatewayConfiguration.IsActiveSetting, "true"),
                new SettingDefinition(StripePaymentGatewayConfiguration.PublishableKeySetting, ""),
                new SettingDefinition(StripePaymentGatewayConfiguration.SecretKeySetting, ""),
                new SettingDefinition(StripePaymentGatewayConfiguration.SuccessUrlSetting, ""),
                new SettingDefinition(StripePaymentGatewayConfiguration.CancelUrlSetting, ""),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.IsActiveSetting, "true"),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.EnvironmentSetting, "sandbox"),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.ClientIdSetting, ""),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.SecretKeySetting, ""),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.ConfiguredCurrencySetting, "USD"),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.DemoUsernameSetting, ""),
                new SettingDefinition(PayPalPaymentGatewayConfiguration.DemoPasswordSetting, "")
            };
        }
    }
}
