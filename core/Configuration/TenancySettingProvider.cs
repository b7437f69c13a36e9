/*
 * Supplies the default value, scopes and client visibility for most custom keys in AppSettings,
 * covering tenant sign-up, user management, session timeout, billing, data source, modules and
 * external login providers. Together with AppSettingProvider's list, it forms the full set of
 * settings the app defines itself. Values are always text: booleans are "true" or "false", and
 * numbers are written as digits that are parsed when read. A key added to AppSettings gets a
 * default, scope and visibility only once it is defined here or in AppSettingProvider.
 */
using System.Collections.Generic;
using Abp.Configuration;
using Peltafen.Compliance.MultiTenancy.HostDashboard;

namespace Peltafen.Compliance.Configuration
{
    /// <summary>
    /// The settings of the host and tenant settings pages, of tenant sign-up and of the host dashboard.
    /// </summary>
    public class TenancySettingProvider : SettingProvider
    {
        /// <summary>
        /// Shorthand for settings that the host sets once and each tenant may override. Users
        /// cannot override them because the User flag is absent. Entries that pass no scopes fall
        /// back to the library's default Application scope, so only the host can change them.
        /// </summary>
        private const SettingScopes ApplicationAndTenant = SettingScopes.Application | SettingScopes.Tenant;

        /// <summary>
        /// Builds a new array on every call with no branching and never reads context. For example,
        /// a tenant that reads SessionTimeOut.TimeOutSecond with nothing stored at tenant or host
        /// level gets "30". Because the scope includes Tenant, that tenant may still store its own
        /// value.
        /// </summary>
        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            // FirstDayOfWeek is the only entry that uses SettingScopes.All, so a user can override
            // it too. TenantManagement, UI.EnableThemeSelect, billing, DataProvider, AgentModule,
            // ZohoEditor and all external login entries pass no scopes and are host-only, while
            // KeepInCache and ObtainFrom may be overridden per tenant. isVisibleToClients appears
            // on the sign-up, captcha, cookie, theme, two-factor, delegation and session-timeout
            // keys, but not on any secret, API key or credential. Among user flags, only
            // AllowSelfRegistration and UserDelegation.IsEnabled default to "true".
            return new[]
            {
                new SettingDefinition(AppSettings.SystemSettings, "{}", scopes: ApplicationAndTenant),
                new SettingDefinition(LocalizationSettingNames.FirstDayOfWeek, "Monday", scopes: SettingScopes.All, isVisibleToClients: true),

                new SettingDefinition(AppSettings.TenantManagement.AllowSelfRegistration, "true", isVisibleToClients: true),
                new SettingDefinition(AppSettings.TenantManagement.IsNewRegisteredTenantActiveByDefault, "true"),
                new SettingDefinition(AppSettings.TenantManagement.UseCaptchaOnRegistration, "false", isVisibleToClients: true),
                new SettingDefinition(AppSettings.TenantManagement.DefaultEdition, ""),

                new SettingDefinition(AppSettings.UserManagement.AllowSelfRegistration, "true", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.IsNewRegisteredUserActiveByDefault, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UserManagement.IsEmailVerificationRequiredForLogin, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UserManagement.IsPhoneVerificationRequiredForLogin, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UserManagement.UseCaptchaOnLogin, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.AllowOneConcurrentLoginPerUser, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UserManagement.IsCookieConsentEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.IsQuickThemeSelectEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.CookieConsent.IsEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.TwoFactorLogin.IsEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.TwoFactorLogin.IsGoogleAuthenticatorEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.TwoFactorLogin.IsEmailProviderEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.TwoFactorLogin.IsSmsProviderEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.UserDelegation.IsEnabled, "true", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.SessionTimeOut.IsEnabled, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.SessionTimeOut.TimeOutSecond, "30", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.SessionTimeOut.ShowTimeOutNotificationSecond, "30", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.SessionTimeOut.ShowLockScreenWhenTimedOut, "false", scopes: ApplicationAndTenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.PasswordComplexity.UseDefaultPasswordComplexitySettings, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UserManagement.PasswordComplexity.PasswordExpireDayCount, "0", scopes: ApplicationAndTenant),

                new SettingDefinition(AppSettings.Notification.IsNotificationConsentDefault, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.UI.EnableThemeSelect, "false", isVisibleToClients: true),

                new SettingDefinition(AppSettings.HostManagement.BillingLegalName, ""),
                new SettingDefinition(AppSettings.HostManagement.BillingAddress, ""),
                new SettingDefinition(AppSettings.HostManagement.BillingTaxVatNumber, ""),

                new SettingDefinition(AppSettings.DataSourceConfiguration.DataProvider, ""),
                new SettingDefinition(AppSettings.DataSourceConfiguration.KeepInCache, "false", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.DataSourceConfiguration.ObtainFrom, "", scopes: ApplicationAndTenant),
                new SettingDefinition(AppSettings.AgentModule.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ZohoEditor.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ZohoEditor.ApiKey, ""),
                new SettingDefinition(AppSettings.ZohoEditor.ServiceUrl, ""),

                new SettingDefinition(AppSettings.ExternalLoginProvider.Facebook.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Facebook.AppId, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Facebook.AppSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Google.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Google.ClientId, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Google.ClientSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Google.UserInfoEndpoint, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Microsoft.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Microsoft.ApplicationId, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Microsoft.ApplicationSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Microsoft.Tenant, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Twitter.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Twitter.ConsumerKey, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.Twitter.ConsumerSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientId, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.Authority, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.LoginUrl, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutUrl, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutRedirectUrl, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.IsEnabled, "false"),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.ClientId, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.ClientSecret, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.Authority, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.MetaDataAddress, ""),
                new SettingDefinition(AppSettings.ExternalLoginProvider.WsFederation.Wtrealm, "")
            };
        }
    }
}
