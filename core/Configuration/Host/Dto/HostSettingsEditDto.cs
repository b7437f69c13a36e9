/*
 * Gathers every section of the host settings page into one object that IHostSettingsAppService
 * returns and accepts whole, reusing the shared email, security and external login DTOs. The
 * sections are plain nested objects with no defaults, so any of them may be null. Several property
 * names differ from their AppSettings keys. For example, TaxVatNo corresponds to
 * HostManagement.BillingTaxVatNumber, and DefaultNotificationConsent corresponds to
 * Notification.IsNotificationConsentDefault.
 */
using Peltafen.Compliance.Configuration.Dto;

namespace Peltafen.Compliance.Configuration.Host.Dto
{
    public class HostSettingsEditDto
    {
        public GeneralSettingsEditDto General { get; set; }

        public TenantManagementSettingsEditDto TenantManagement { get; set; }

        public HostUserManagementSettingsEditDto UserManagement { get; set; }

        public EmailSettingsEditDto Email { get; set; }

        public SecuritySettingsEditDto Security { get; set; }

        public HostBillingSettingsEditDto Billing { get; set; }

        public OtherSettingsEditDto OtherSettings { get; set; }

        public ExternalLoginProviderSettingsEditDto ExternalLoginProviderSettings { get; set; }
    }

    public class GeneralSettingsEditDto
    {
        public string Timezone { get; set; }
    }

    public class TenantManagementSettingsEditDto
    {
        public bool AllowSelfRegistration { get; set; }

        public bool IsNewRegisteredTenantActiveByDefault { get; set; }

        public bool UseCaptchaOnRegistration { get; set; }

        public int? DefaultEdition { get; set; }
    }

    /// <summary>
    /// IsQuickThemeSelectEnabled appears here and again in OtherSettingsEditDto, while AppSettings
    /// has one key of that name.
    /// </summary>
    public class HostUserManagementSettingsEditDto
    {
        public bool AllowSelfRegistration { get; set; }

        public bool IsNewRegisteredUserActiveByDefault { get; set; }

        public bool IsCookieConsentEnabled { get; set; }

        public bool IsQuickThemeSelectEnabled { get; set; }

        public bool IsEmailVerificationEnabled { get; set; }

        public bool IsCookieSettingsRequired { get; set; }

        public bool IsPhoneVerificationEnabled { get; set; }

        public bool DefaultNotificationConsent { get; set; }

        public bool IsTwoFactorLoginEnabled { get; set; }

        public bool UseCaptchaOnLogin { get; set; }

        public bool EnableThemeSelect { get; set; }

        public bool IsUserDelegationEnabled { get; set; }

        public bool AllowOneConcurrentLoginPerUser { get; set; }

        public SessionTimeOutSettingsEditDto SessionTimeOutSettings { get; set; }
    }

    public class HostBillingSettingsEditDto
    {
        public string LegalName { get; set; }

        public string Address { get; set; }

        public string TaxVatNo { get; set; }
    }

    public class OtherSettingsEditDto
    {
        public bool IsQuickThemeSelectEnabled { get; set; }
    }
}
