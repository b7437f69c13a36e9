/*
 * Catalogues setting names as string constants, grouped into nested static classes that mirror the
 * dotted key. For example, UserManagement.SessionTimeOut.TimeOutSecond holds
 * "App.UserManagement.SessionTimeOut.TimeOutSecond". AppSettingProvider and TenancySettingProvider
 * give a default and scopes to every custom App.* key here. Members that alias AbpZeroSettingNames
 * or NotificationSettingNames reuse names the library owns. Because the values are const, they are
 * compiled into callers, and renaming a string changes the stored key, so values saved under the
 * old key are no longer found.
 */
using Abp.Notifications;
using Abp.Zero.Configuration;

namespace Peltafen.Compliance.Configuration
{
    public static class AppSettings
    {
        /// <summary>
        /// Both keys are defined in AppSettingProvider. Theme is sent to clients and users can
        /// override it, while Logo stays on the server at host or tenant level.
        /// </summary>
        public static class UiManagement
        {
            public const string Theme = "App.UiManagement.Theme";

            public const string Logo = "App.UiManagement.Logo";
        }

        /// <summary>
        /// Most keys in this group get their defaults in TenancySettingProvider at application and
        /// tenant scope. EnableGoogleAuthenticator is the exception and is defined in
        /// AppSettingProvider.
        /// </summary>
        public static class UserManagement
        {
            /// <summary>
            /// This key is distinct from TenantManagement.AllowSelfRegistration. This one governs
            /// user sign-up and can be set per tenant, while that one is host-only.
            /// </summary>
            public const string AllowSelfRegistration = "App.UserManagement.AllowSelfRegistration";
            public const string IsNewRegisteredUserActiveByDefault = "App.UserManagement.IsNewRegisteredUserActiveByDefault";
            public const string IsEmailVerificationRequiredForLogin = "App.UserManagement.IsEmailVerificationRequiredForLogin";
            public const string IsPhoneVerificationRequiredForLogin = "App.UserManagement.IsPhoneVerificationRequiredForLogin";
            public const string UseCaptchaOnLogin = "App.UserManagement.UseCaptchaOnLogin";
            public const string AllowOneConcurrentLoginPerUser = "App.UserManagement.AllowOneConcurrentLoginPerUser";
            /// <summary>
            /// IsCookieConsentEnabled and CookieConsent.IsEnabled below are two separate keys, each
            /// defaulting to false. Setting one leaves the other unchanged.
            /// </summary>
            public const string IsCookieConsentEnabled = "App.UserManagement.IsCookieConsentEnabled";
            public const string IsQuickThemeSelectEnabled = "App.UserManagement.IsQuickThemeSelectEnabled";

            public static class CookieConsent
            {
                public const string IsEnabled = "App.UserManagement.CookieConsent.IsEnabled";
            }

            /// <summary>
            /// IsEnabled is the overall two-factor switch, and the three provider flags are
            /// separate keys. All four default to "false" and are sent to clients.
            /// </summary>
            public static class TwoFactorLogin
            {
                public const string IsEnabled = "App.UserManagement.TwoFactorLogin.IsEnabled";
                /// <summary>
                /// This is a different key from UserManagement.EnableGoogleAuthenticator further
                /// down. The two are stored and defaulted separately.
                /// </summary>
                public const string IsGoogleAuthenticatorEnabled = "App.UserManagement.TwoFactorLogin.IsGoogleAuthenticatorEnabled";
                public const string IsEmailProviderEnabled = "App.UserManagement.TwoFactorLogin.IsEmailProviderEnabled";
                public const string IsSmsProviderEnabled = "App.UserManagement.TwoFactorLogin.IsSmsProviderEnabled";
            }

            public static class UserDelegation
            {
                public const string IsEnabled = "App.UserManagement.UserDelegation.IsEnabled";
            }

            /// <summary>
            /// Both second counts default to "30" and are stored as text, while
            /// SessionTimeOutSettingsEditDto carries them as int.
            /// </summary>
            public static class SessionTimeOut
            {
                public const string IsEnabled = "App.UserManagement.SessionTimeOut.IsEnabled";
                public const string TimeOutSecond = "App.UserManagement.SessionTimeOut.TimeOutSecond";
                public const string ShowTimeOutNotificationSecond = "App.UserManagement.SessionTimeOut.ShowTimeOutNotificationSecond";
                public const string ShowLockScreenWhenTimedOut = "App.UserManagement.SessionTimeOut.ShowLockScreenWhenTimedOut";
            }

            /// <summary>
            /// The first two keys are defined by the app. The rest alias AbpZeroSettingNames, so
            /// the app and the library read one stored value under one name, and neither provider
            /// here defines them.
            /// </summary>
            public static class PasswordComplexity
            {
                public const string UseDefaultPasswordComplexitySettings = "App.UserManagement.PasswordComplexity.UseDefaultPasswordComplexitySettings";
                public const string PasswordExpireDayCount = "App.UserManagement.PasswordComplexity.PasswordExpireDayCount";
                public const string RequireDigit = AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireDigit;
                public const string RequireLowercase = AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireLowercase;
                public const string RequireNonAlphanumeric = AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireNonAlphanumeric;
                public const string RequireUppercase = AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireUppercase;
                public const string RequiredLength = AbpZeroSettingNames.UserManagement.PasswordComplexity.RequiredLength;
            }

            /// <summary>
            /// All three alias library names and match UserLockOutSettingsEditDto's properties one
            /// for one.
            /// </summary>
            public static class UserLockOut
            {
                public const string IsEnabled = AbpZeroSettingNames.UserManagement.UserLockOut.IsEnabled;
                public const string MaxFailedAccessAttemptsBeforeLockout = AbpZeroSettingNames.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout;
                public const string DefaultAccountLockoutSeconds = AbpZeroSettingNames.UserManagement.UserLockOut.DefaultAccountLockoutSeconds;
            }

            /// <summary>
            /// Defined in AppSettingProvider at application and tenant scope with default "false",
            /// and sent to clients.
            /// </summary>
            public const string EnableGoogleAuthenticator = "App.UserManagement.EnableGoogleAuthenticator";

            /// <summary>
            /// Inside UserManagement, the name Notification refers to this class, not to the
            /// top-level AppSettings.Notification. ReceiveNotifications reuses the library's
            /// notification setting name.
            /// </summary>
            public static class Notification
            {
                public const string ReceiveNotifications = NotificationSettingNames.ReceiveNotifications;
            }
        }

        /// <summary>
        /// Top-level key whose default is the text {} rather than an empty string, settable by the
        /// host and by each tenant.
        /// </summary>
        public const string SystemSettings = "App.SystemSettings";

        /// <summary>
        /// SharePeopleBetweenEmpresas is defined in AppSettingProvider with default "false". It is
        /// scoped to host and tenant and is not sent to clients.
        /// </summary>
        public static class People
        {
            public const string SharePeopleBetweenEmpresas = "App.People.SharePeopleBetweenEmpresas";
        }

        /// <summary>
        /// All four keys are host-only because TenancySettingProvider gives them no scopes.
        /// AllowSelfRegistration and UseCaptchaOnRegistration are sent to clients.
        /// </summary>
        public static class TenantManagement
        {
            public const string AllowSelfRegistration = "App.TenantManagement.AllowSelfRegistration";
            public const string IsNewRegisteredTenantActiveByDefault = "App.TenantManagement.IsNewRegisteredTenantActiveByDefault";
            public const string UseCaptchaOnRegistration = "App.TenantManagement.UseCaptchaOnRegistration";
            public const string DefaultEdition = "App.TenantManagement.DefaultEdition";
        }

        /// <summary>
        /// UseCaptchaOnRegistration here is the same string as TenantManagement's, so both names
        /// read one stored value and a single definition covers it.
        /// </summary>
        public static class Security
        {
            // The captcha on tenant registration that the host's tenant management settings switch.
            public const string UseCaptchaOnRegistration = TenantManagement.UseCaptchaOnRegistration;
        }

        /// <summary>
        /// IsNotificationConsentDefault defaults to "false" at application and tenant scope and is
        /// not sent to clients.
        /// </summary>
        public static class Notification
        {
            public const string IsNotificationConsentDefault = "App.Notification.IsNotificationConsentDefault";
        }

        /// <summary>
        /// EnableThemeSelect is host-only, yet its value is sent to clients.
        /// </summary>
        public static class UI
        {
            public const string EnableThemeSelect = "App.UI.EnableThemeSelect";
        }

        /// <summary>
        /// The billing keys are host-only with empty defaults. HostBillingSettingsEditDto names
        /// them LegalName, Address and TaxVatNo.
        /// </summary>
        public static class HostManagement
        {
            public const string BillingLegalName = "App.HostManagement.BillingLegalName";
            public const string BillingAddress = "App.HostManagement.BillingAddress";
            public const string BillingTaxVatNumber = "App.HostManagement.BillingTaxVatNumber";
        }

        /// <summary>
        /// DataProvider is host-only, while KeepInCache and ObtainFrom may also be set per tenant.
        /// AppSettingsEditDto carries this group as DataModuleSettings.
        /// </summary>
        public static class DataSourceConfiguration
        {
            public const string DataProvider = "App.DataSourceConfiguration.DataProvider";
            public const string KeepInCache = "App.DataSourceConfiguration.KeepInCache";
            public const string ObtainFrom = "App.DataSourceConfiguration.ObtainFrom";
        }

        /// <summary>
        /// The AgentModule and ZohoEditor keys are host-only and default to "false" or empty. They
        /// line up with AgentModuleSettingsEditDto and ZohoEditorSettingsEditDto.
        /// </summary>
        public static class AgentModule
        {
            public const string IsEnabled = "App.AgentModule.IsEnabled";
        }

        public static class ZohoEditor
        {
            public const string IsEnabled = "App.ZohoEditor.IsEnabled";
            public const string ApiKey = "App.ZohoEditor.ApiKey";
            public const string ServiceUrl = "App.ZohoEditor.ServiceUrl";
        }

        /// <summary>
        /// There is one class per login provider, each with an IsEnabled flag plus its credentials.
        /// Every key is host-only and none is sent to clients, so AppSecret, ClientSecret and
        /// similar values are not exposed to client script.
        /// </summary>
        public static class ExternalLoginProvider
        {
            public static class Facebook
            {
                public const string IsEnabled = "App.ExternalLoginProvider.Facebook.IsEnabled";
                public const string AppId = "App.ExternalLoginProvider.Facebook.AppId";
                public const string AppSecret = "App.ExternalLoginProvider.Facebook.AppSecret";
            }

            public static class Google
            {
                public const string IsEnabled = "App.ExternalLoginProvider.Google.IsEnabled";
                public const string ClientId = "App.ExternalLoginProvider.Google.ClientId";
                public const string ClientSecret = "App.ExternalLoginProvider.Google.ClientSecret";
                public const string UserInfoEndpoint = "App.ExternalLoginProvider.Google.UserInfoEndpoint";
            }

            public static class Microsoft
            {
                public const string IsEnabled = "App.ExternalLoginProvider.Microsoft.IsEnabled";
                public const string ApplicationId = "App.ExternalLoginProvider.Microsoft.ApplicationId";
                public const string ApplicationSecret = "App.ExternalLoginProvider.Microsoft.ApplicationSecret";
                public const string Tenant = "App.ExternalLoginProvider.Microsoft.Tenant";
            }

            public static class Twitter
            {
                public const string IsEnabled = "App.ExternalLoginProvider.Twitter.IsEnabled";
                public const string ConsumerKey = "App.ExternalLoginProvider.Twitter.ConsumerKey";
                public const string ConsumerSecret = "App.ExternalLoginProvider.Twitter.ConsumerSecret";
            }

            public static class OpenIdConnect
            {
                public const string IsEnabled = "App.ExternalLoginProvider.OpenIdConnect.IsEnabled";
                public const string ClientId = "App.ExternalLoginProvider.OpenIdConnect.ClientId";
                public const string ClientSecret = "App.ExternalLoginProvider.OpenIdConnect.ClientSecret";
                public const string Authority = "App.ExternalLoginProvider.OpenIdConnect.Authority";
                public const string LoginUrl = "App.ExternalLoginProvider.OpenIdConnect.LoginUrl";
                public const string LogoutUrl = "App.ExternalLoginProvider.OpenIdConnect.LogoutUrl";
                public const string LogoutRedirectUrl = "App.ExternalLoginProvider.OpenIdConnect.LogoutRedirectUrl";
            }

            /// <summary>
            /// MetaDataAddress and Wtrealm keep the same spelling as the matching properties of
            /// WsFederationExternalLoginProviderSettingsEditDto.
            /// </summary>
            public static class WsFederation
            {
                public const string IsEnabled = "App.ExternalLoginProvider.WsFederation.IsEnabled";
                public const string ClientId = "App.ExternalLoginProvider.WsFederation.ClientId";
                public const string ClientSecret = "App.ExternalLoginProvider.WsFederation.ClientSecret";
                public const string Authority = "App.ExternalLoginProvider.WsFederation.Authority";
                public const string MetaDataAddress = "App.ExternalLoginProvider.WsFederation.MetaDataAddress";
                public const string Wtrealm = "App.ExternalLoginProvider.WsFederation.Wtrealm";
            }
        }

        /// <summary>
        /// CollectedDataFormat defaults to "zip", and because no scopes are given, only the host
        /// can change it.
        /// </summary>
        public static class Gdpr
        {
            public const string CollectedDataFormat = "App.Gdpr.CollectedDataFormat";
        }
    }
}
