/*
 * Reads and writes the host settings screen as one aggregate DTO, split into general, tenant
 * management, user management, email, security, billing, other and external login sections.
 * GetAllSettings fills each section through a private getter that reads from SettingManager or
 * TenantSettingsCache. UpdateAllSettings passes each section of the same DTO to a matching private
 * updater, awaiting them one after another. Almost every write goes to application level as text,
 * so booleans and integers are turned into strings on write and parsed back by typed reads. The
 * order inside UpdateAllSettings decides which write wins when two sections touch the same value,
 * and the external login options cache is cleared only after every section has been written.
 */
using System;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Net.Mail;
using Abp.Timing;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Configuration.Dto;
using Peltafen.Compliance.Configuration.Host.Dto;
using Peltafen.Compliance.Configuration.Tenants;
using Peltafen.Compliance.Security;
using Peltafen.Compliance.Authentication.TwoFactor;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authentication;

namespace Peltafen.Compliance.Configuration.Host
{
    /// <summary>
    /// Every public method of this service requires the host settings permission; the check comes
    /// from this class-level attribute, not from code inside the methods.
    /// </summary>
    [AbpAuthorize(AppPermissions.Pages_Administration_Host_Settings)]
    public class HostSettingsAppService : SettingsAppServiceBase, IHostSettingsAppService
    {
        /// <summary>
        /// Property-injected, so the container sets it after construction rather than through a
        /// constructor; UpdateAllSettings calls ClearCache on it only at the very end, after all
        /// settings have already been written.
        /// </summary>
        public IExternalLoginOptionsCacheManager ExternalLoginOptionsCacheManager { get; set; }

        /// <summary>
        /// Builds the whole DTO by awaiting each section getter in turn, in initializer order. No
        /// getter depends on another, so the order only affects the sequence of store and cache
        /// reads. Some getters read through the scoped lookup while the updaters always write at
        /// application level; see the individual getters.
        /// </summary>
        public async Task<HostSettingsEditDto> GetAllSettings()
        {
            var hostSettings = new HostSettingsEditDto
            {
                General = await GetGeneralSettingsAsync(),
                TenantManagement = await GetTenantManagementSettingsAsync(),
                UserManagement = await GetUserManagementSettingsEditDto(),
                Email = await GetEmailSettingsAsync(),
                Security = await GetSecuritySettingsEditDto(),
                Billing = await GetHostBillingSettingsAsync(),
                OtherSettings = await GetOtherSettingsAsync(),
                ExternalLoginProviderSettings = await GetExternalLoginProviderSettings()
            };

            return hostSettings;
        }

        /// <summary>
        /// Writes every section of input in a fixed order, with no comparison against stored values
        /// except for the time zone. Each section object must be non-null, because every updater
        /// reads its members directly. If one updater throws, the updaters after it and the cache
        /// clear are not reached.
        /// </summary>
        public async Task UpdateAllSettings(HostSettingsEditDto input)
        {
            // Only the time zone is written conditionally: it is skipped when it already equals
            // the currently resolved value.
            await UpdateGeneralSettingsAsync(input.General);
            // Tenant management keys live under AppSettings.TenantManagement and user management
            // keys under AppSettings.UserManagement, so the two self-registration flags are
            // independent values.
            await UpdateTenantManagementSettingsAsync(input.TenantManagement);
            // Among other values this writes the cached quick theme select flag from the
            // UserManagement section; UpdateOtherSettingsAsync writes the same flag again a few
            // steps later.
            await UpdateUserManagementSettingsAsync(input.UserManagement);
            await UpdateEmailSettingsAsync(input.Email);
            // Security also writes keys under AppSettings.UserManagement, but different ones from
            // the user management section, so swapping these two calls would not change the stored
            // result.
            await UpdateSecuritySettingsAsync(input.Security);
            await UpdateHostBillingSettingsAsync(input.Billing);
            // Runs after UpdateUserManagementSettingsAsync and writes the same quick theme select
            // cache entry, so this value is the one that remains. Example:
            // UserManagement.IsQuickThemeSelectEnabled true and
            // OtherSettings.IsQuickThemeSelectEnabled false leaves false stored.
            await UpdateOtherSettingsAsync(input.OtherSettings);
            await UpdateExternalLoginProviderSettingsAsync(input.ExternalLoginProviderSettings);
            // Placed last so the clear happens once every section, including the external login
            // providers written just above, has been stored.
            ExternalLoginOptionsCacheManager.ClearCache();
        }

        #region Private methods

        /// <summary>
        /// The time zone is read through the scoped lookup, which ABP resolves for the current
        /// session and falls back to the application or default value; the updater writes only the
        /// application value.
        /// </summary>
        private async Task<GeneralSettingsEditDto> GetGeneralSettingsAsync()
        {
            var settingTimezone = await SettingManager.GetSettingValueAsync(TimingSettingNames.TimeZone);

            return new GeneralSettingsEditDto
            {
                Timezone = settingTimezone
            };
        }

        /// <summary>
        /// Compares against the same scoped read as the getter. Example: resolved value "UTC" and
        /// input "UTC" writes nothing; any other input string is written at application level.
        /// </summary>
        private async Task UpdateGeneralSettingsAsync(GeneralSettingsEditDto settings)
        {
            var currentTimeZoneSetting = await SettingManager.GetSettingValueAsync(TimingSettingNames.TimeZone);
            if (currentTimeZoneSetting != settings.Timezone)
            {
                await SettingManager.ChangeSettingForApplicationAsync(TimingSettingNames.TimeZone, settings.Timezone);
            }
        }

        /// <summary>
        /// The three flags are read at application level only. The default edition is stored as
        /// text and is copied into the DTO only when it is non-empty and names an existing edition.
        /// </summary>
        private async Task<TenantManagementSettingsEditDto> GetTenantManagementSettingsAsync()
        {
            var settings = new TenantManagementSettingsEditDto
            {
                AllowSelfRegistration = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.TenantManagement.AllowSelfRegistration),
                IsNewRegisteredTenantActiveByDefault = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.TenantManagement.IsNewRegisteredTenantActiveByDefault),
                UseCaptchaOnRegistration = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.TenantManagement.UseCaptchaOnRegistration)
            };

            // Raw setting text, for example "3"; an empty string means no default edition is set.
            var defaultEditionId = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.TenantManagement.DefaultEdition);
            // The && short-circuits, so an empty string never reaches Convert.ToInt32. Non-numeric
            // text such as "abc" makes Convert.ToInt32 throw FormatException, failing the whole
            // call. Example: "3" with edition 3 present sets DefaultEdition to 3; "3" with no
            // edition 3 leaves DefaultEdition at the DTO's default.
            if (!string.IsNullOrEmpty(defaultEditionId) &&
                await EditionManager.FindByIdAsync(Convert.ToInt32(defaultEditionId)) != null)
            {
                // Parses the same string a second time; it is the value that was just checked
                // against EditionManager.
                settings.DefaultEdition = Convert.ToInt32(defaultEditionId);
            }

            return settings;
        }

        /// <summary>
        /// Writes all four tenant management values unconditionally; the three booleans are stored
        /// as "true" or "false".
        /// </summary>
        private async Task UpdateTenantManagementSettingsAsync(TenantManagementSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.TenantManagement.AllowSelfRegistration, settings.AllowSelfRegistration.ToString().ToLower());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.TenantManagement.IsNewRegisteredTenantActiveByDefault, settings.IsNewRegisteredTenantActiveByDefault.ToString().ToLower());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.TenantManagement.UseCaptchaOnRegistration, settings.UseCaptchaOnRegistration.ToString().ToLower());
            // Stored as its string form, which GetTenantManagementSettingsAsync later parses with
            // Convert.ToInt32 and checks against EditionManager before showing it.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.TenantManagement.DefaultEdition, settings.DefaultEdition.ToString().ToLower());
        }

        /// <summary>
        /// Reads are a mix: some keys at application level only, others through the scoped lookup,
        /// and two flags from TenantSettingsCache instead of SettingManager. Each value is awaited
        /// one by one before the DTO is assembled.
        /// </summary>
        private async Task<HostUserManagementSettingsEditDto> GetUserManagementSettingsEditDto()
        {
            // Application-level read, matching the application-level write in
            // UpdateUserManagementSettingsAsync, so the value shown is what this screen last saved
            // or the setting's default.
            var isSelfRegistrationAllowed = await SettingManager
                .GetSettingValueForApplicationAsync<bool>(AppSettings.UserManagement.AllowSelfRegistration);
            // IsCookieConsentEnabled comes from the cache, while IsCookieSettingsRequired on the
            // next line reads the setting named CookieConsent.IsEnabled; they are two separate
            // values with different sources and different write paths.
            var isCookieConsentEnabled = await TenantSettingsCache.IsCookieConsentEnabledAsync();
            var isCookieSettingsRequired = await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.CookieConsent.IsEnabled);
            // The same cached value is also read by GetOtherSettingsAsync, so both sections of the
            // DTO report it.
            var isQuickThemeSelectEnabled = await TenantSettingsCache.IsQuickThemeSelectEnabledAsync();
            var isNewRegisteredUserActiveByDefault = await SettingManager
                .GetSettingValueForApplicationAsync<bool>(AppSettings.UserManagement.IsNewRegisteredUserActiveByDefault);

            // Verification, two-factor master switch, notification consent, delegation,
            // single-login and session time-out values use the scoped read, whereas the updater
            // writes all of them at application level.
            var isEmailVerificationEnabled = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.UserManagement.IsEmailVerificationRequiredForLogin);

            var isPhoneVerificationEnabled = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.UserManagement.IsPhoneVerificationRequiredForLogin);

            var isTwoFactorLoginEnabled = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.UserManagement.TwoFactorLogin.IsEnabled);

            // Captcha on login and, below, theme select are read at application level only, like
            // self-registration.
            var useCaptcha = await SettingManager
                .GetSettingValueForApplicationAsync<bool>(AppSettings.UserManagement.UseCaptchaOnLogin);

            var defaultNotificationConsent = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.Notification.IsNotificationConsentDefault);

            bool enableThemeSelect = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.UI.EnableThemeSelect);

            var isUserDelegationEnabled = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.UserManagement.UserDelegation.IsEnabled);

            var allowOneConcurrentLoginPerUser = await SettingManager
                .GetSettingValueAsync<bool>(AppSettings.UserManagement.AllowOneConcurrentLoginPerUser);

            // Grouped into their own DTO so that UpdateSessionTimeOutSettingsAsync can write it
            // back key for key; the two integers are read as int and the two flags as bool.
            var sessionTimeOutSettings = new SessionTimeOutSettingsEditDto
            {
                IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.SessionTimeOut.IsEnabled),
                TimeOutSecond = await SettingManager.GetSettingValueAsync<int>(AppSettings.UserManagement.SessionTimeOut.TimeOutSecond),
                ShowTimeOutNotificationSecond = await SettingManager.GetSettingValueAsync<int>(AppSettings.UserManagement.SessionTimeOut.ShowTimeOutNotificationSecond),
                ShowLockScreenWhenTimedOut = await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.SessionTimeOut.ShowLockScreenWhenTimedOut)
            };

            return new HostUserManagementSettingsEditDto
            {
                AllowSelfRegistration = isSelfRegistrationAllowed, 
                IsNewRegisteredUserActiveByDefault = isNewRegisteredUserActiveByDefault,
                IsCookieConsentEnabled = isCookieConsentEnabled,
                IsQuickThemeSelectEnabled = isQuickThemeSelectEnabled,
                IsEmailVerificationEnabled = isEmailVerificationEnabled,
                IsCookieSettingsRequired = isCookieSettingsRequired,
                IsPhoneVerificationEnabled = isPhoneVerificationEnabled,
                DefaultNotificationConsent = defaultNotificationConsent,
                IsTwoFactorLoginEnabled = isTwoFactorLoginEnabled,
                UseCaptchaOnLogin = useCaptcha,
                EnableThemeSelect = enableThemeSelect,
                IsUserDelegationEnabled = isUserDelegationEnabled,
                AllowOneConcurrentLoginPerUser = allowOneConcurrentLoginPerUser,
                SessionTimeOutSettings = sessionTimeOutSettings
            };
        }

        /// <summary>
        /// Writes every user management value unconditionally at application level, except the two
        /// flags that go through TenantSettingsCache. The single-login flag and the session
        /// time-out group are handed to helpers at the end.
        /// </summary>
        private async Task UpdateUserManagementSettingsAsync(HostUserManagementSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.AllowSelfRegistration,
                settings.AllowSelfRegistration.ToString().ToLower()
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.IsNewRegisteredUserActiveByDefault,
                settings.IsNewRegisteredUserActiveByDefault.ToString().ToLower()
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.IsEmailVerificationRequiredForLogin,
                settings.IsEmailVerificationEnabled.ToString().ToLower()
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.IsPhoneVerificationRequiredForLogin,
                settings.IsPhoneVerificationEnabled.ToString().ToLower()
            );

            await TenantSettingsCache.UpdateCookieConsentEnabledAsync(settings.IsCookieConsentEnabled);
            // This cached value is written again by UpdateOtherSettingsAsync later in
            // UpdateAllSettings, which then takes effect.
            await TenantSettingsCache.UpdateQuickThemeSelectEnabledAsync(settings.IsQuickThemeSelectEnabled);
            // Convert.ToString on a bool yields "True" or "False", so this key is stored
            // capitalised, unlike the lower-cased flags around it; it is the value the getter
            // returns as IsCookieSettingsRequired.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UserManagement.CookieConsent.IsEnabled,
                Convert.ToString(settings.IsCookieSettingsRequired));

            // Only the master two-factor switch is written here; the per-provider switches belong
            // to the security section and are written by UpdateTwoFactorLoginSettingsAsync.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UserManagement.TwoFactorLogin.IsEnabled,
                                        settings.IsTwoFactorLoginEnabled.ToString().ToLower());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UserManagement.UseCaptchaOnLogin,
                                        settings.UseCaptchaOnLogin.ToString().ToLower());

            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.Notification.IsNotificationConsentDefault,
                                        settings.DefaultNotificationConsent.ToString().ToLower());

            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UI.EnableThemeSelect,
                                        settings.EnableThemeSelect.ToString().ToLower());

            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UserManagement.UserDelegation.IsEnabled,
                settings.IsUserDelegationEnabled.ToString().ToLower());

            await UpdateOneConcurrentLoginPerUserSettingAsync(settings.AllowOneConcurrentLoginPerUser);
            // SessionTimeOutSettings must be non-null because the helper reads its members
            // directly.
            await UpdateSessionTimeOutSettingsAsync(settings.SessionTimeOutSettings);
        }

        /// <summary>
        /// Writes the four session time-out values at application level. Integers are stored as
        /// digit strings, for example 1800 becomes "1800", and the flags as "true" or "false".
        /// </summary>
        private async Task UpdateSessionTimeOutSettingsAsync(SessionTimeOutSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.SessionTimeOut.IsEnabled,
                settings.IsEnabled.ToString().ToLower()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.SessionTimeOut.TimeOutSecond,
                settings.TimeOutSecond.ToString()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.SessionTimeOut.ShowTimeOutNotificationSecond,
                settings.ShowTimeOutNotificationSecond.ToString()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.SessionTimeOut.ShowLockScreenWhenTimedOut,
                settings.ShowLockScreenWhenTimedOut.ToString().ToLower()
            );
        }

        /// <summary>
        /// Single-key helper for the one-concurrent-login flag, stored as "true" or "false" at
        /// application level.
        /// </summary>
        private async Task UpdateOneConcurrentLoginPerUserSettingAsync(bool allowOneConcurrentLoginPerUser)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.AllowOneConcurrentLoginPerUser,
                allowOneConcurrentLoginPerUser.ToString().ToLower()
            );
        }

        /// <summary>
        /// Email values use the scoped lookup; the SMTP port is read as int, the two SMTP flags as
        /// bool, and everything else, the password included, as a raw string placed directly in the
        /// DTO.
        /// </summary>
        private async Task<EmailSettingsEditDto> GetEmailSettingsAsync()
        {
            return new EmailSettingsEditDto
            {
                DefaultFromAddress = await SettingManager.GetSettingValueAsync(EmailSettingNames.DefaultFromAddress),
                DefaultFromDisplayName = await SettingManager.GetSettingValueAsync(EmailSettingNames.DefaultFromDisplayName),
                Smtp = new SmtpSettingsEditDto
                {
                    Host = await SettingManager.GetSettingValueAsync(EmailSettingNames.Smtp.Host),
                    Port = await SettingManager.GetSettingValueAsync<int>(EmailSettingNames.Smtp.Port),
                    UserName = await SettingManager.GetSettingValueAsync(EmailSettingNames.Smtp.UserName),
                    Password = await SettingManager.GetSettingValueAsync(EmailSettingNames.Smtp.Password),
                    Domain = await SettingManager.GetSettingValueAsync(EmailSettingNames.Smtp.Domain),
                    EnableSsl = await SettingManager.GetSettingValueAsync<bool>(EmailSettingNames.Smtp.EnableSsl),
                    UseDefaultCredentials = await SettingManager.GetSettingValueAsync<bool>(EmailSettingNames.Smtp.UseDefaultCredentials),
                }
            };
        }

        /// <summary>
        /// Writes every email value at application level. Strings are passed exactly as received,
        /// with no trimming or emptiness check, so a blank field in the input replaces the stored
        /// value. settings.Smtp must be non-null.
        /// </summary>
        private async Task UpdateEmailSettingsAsync(EmailSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.DefaultFromAddress,
                settings.DefaultFromAddress
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.DefaultFromDisplayName,
                settings.DefaultFromDisplayName
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.Host,
                settings.Smtp.Host
            );
            // Stored as its digit string, for example 25 becomes "25", which the getter parses
            // back with its int read.
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.Port,
                settings.Smtp.Port.ToString()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.UserName,
                settings.Smtp.UserName
            );
            // Written whatever its value, so sending back the password returned by GetAllSettings
            // stores the same value again.
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.Password,
                settings.Smtp.Password
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.Domain,
                settings.Smtp.Domain
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.EnableSsl,
                settings.Smtp.EnableSsl.ToString().ToLower()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                EmailSettingNames.Smtp.UseDefaultCredentials,
                settings.Smtp.UseDefaultCredentials.ToString().ToLower()
            );
        }

        /// <summary>
        /// Reads the custom password rules at application level, then adds
        /// DefaultPasswordComplexity, built from literals rather than settings: all four character
        /// classes required, RequiredLength 12 and PasswordExpireDayCount 90. The custom rules are
        /// read even when UseDefaultPasswordComplexitySettings is true, so the client always
        /// receives both sets.
        /// </summary>
        private async Task<SecuritySettingsEditDto> GetSecuritySettingsEditDto()
        {
            return new SecuritySettingsEditDto
            {
                UseDefaultPasswordComplexitySettings = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.UserManagement.PasswordComplexity.UseDefaultPasswordComplexitySettings),
                PasswordComplexity = new PasswordComplexitySetting
                {
                    RequireDigit = await SettingManager.GetSettingValueForApplicationAsync<bool>(
                        AppSettings.UserManagement.PasswordComplexity.RequireDigit
                    ),
                    RequireLowercase = await SettingManager.GetSettingValueForApplicationAsync<bool>(
                        AppSettings.UserManagement.PasswordComplexity.RequireLowercase
                    ),
                    RequireNonAlphanumeric = await SettingManager.GetSettingValueForApplicationAsync<bool>(
                        AppSettings.UserManagement.PasswordComplexity.RequireNonAlphanumeric
                    ),
                    RequireUppercase = await SettingManager.GetSettingValueForApplicationAsync<bool>(
                        AppSettings.UserManagement.PasswordComplexity.RequireUppercase
                    ),
                    RequiredLength = await SettingManager.GetSettingValueForApplicationAsync<int>(
                        AppSettings.UserManagement.PasswordComplexity.RequiredLength
                    ),
                    PasswordExpireDayCount = await SettingManager.GetSettingValueForApplicationAsync<int>(
                        AppSettings.UserManagement.PasswordComplexity.PasswordExpireDayCount
                    )
                },
                DefaultPasswordComplexity = new PasswordComplexitySetting
                {
                    RequireDigit = true,
                    RequireLowercase = true,
                    RequireNonAlphanumeric = true,
                    RequireUppercase = true,
                    RequiredLength = 12,
                    PasswordExpireDayCount = 90
                },
                UserLockOut = await GetUserLockOutSettingsAsync(),
                TwoFactorLogin = await GetTwoFactorLoginSettingsAsync()
            };
        }

        /// <summary>
        /// The use-default flag is always written; the custom rules are written only when that flag
        /// is false. Example: if the input says true, the stored RequireDigit, RequiredLength and
        /// the rest keep their previous values and input.PasswordComplexity is ignored. Lockout and
        /// two-factor provider settings are written either way.
        /// </summary>
        private async Task UpdateSecuritySettingsAsync(SecuritySettingsEditDto settings)
        {
            // ToLowerInvariant gives "true" or "false", the same text ToLower produces elsewhere
            // for these two values.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.UserManagement.PasswordComplexity.UseDefaultPasswordComplexitySettings,
                settings.UseDefaultPasswordComplexitySettings.ToString().ToLowerInvariant());

            if (!settings.UseDefaultPasswordComplexitySettings)
            {
                await UpdatePasswordComplexitySettingsAsync(settings.PasswordComplexity);
            }

            await UpdateUserLockOutSettingsAsync(settings.UserLockOut);
            await UpdateTwoFactorLoginSettingsAsync(settings.TwoFactorLogin);
        }

        /// <summary>
        /// Writes the six custom password rules at application level; the integers go in as digit
        /// strings, for example RequiredLength 8 becomes "8".
        /// </summary>
        private async Task UpdatePasswordComplexitySettingsAsync(PasswordComplexitySetting settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.RequireDigit,
                settings.RequireDigit.ToString().ToLowerInvariant()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.RequireLowercase,
                settings.RequireLowercase.ToString().ToLowerInvariant()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.RequireNonAlphanumeric,
                settings.RequireNonAlphanumeric.ToString().ToLowerInvariant()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.RequireUppercase,
                settings.RequireUppercase.ToString().ToLowerInvariant()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.RequiredLength,
                settings.RequiredLength.ToString()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.PasswordComplexity.PasswordExpireDayCount,
                settings.PasswordExpireDayCount.ToString()
            );
        }

        /// <summary>
        /// The three billing values are read at application level only, as raw strings, and
        /// UpdateHostBillingSettingsAsync writes them back unchanged.
        /// </summary>
        private async Task<HostBillingSettingsEditDto> GetHostBillingSettingsAsync()
        {
            return new HostBillingSettingsEditDto
            {
                LegalName = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.HostManagement.BillingLegalName),
                Address = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.HostManagement.BillingAddress),
                TaxVatNo = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.HostManagement.BillingTaxVatNumber)
            };
        }

        /// <summary>
        /// Holds a single value, read from the same cache entry as the user management section's
        /// IsQuickThemeSelectEnabled.
        /// </summary>
        private async Task<OtherSettingsEditDto> GetOtherSettingsAsync()
        {
            return new OtherSettingsEditDto
            {
                IsQuickThemeSelectEnabled = await TenantSettingsCache.IsQuickThemeSelectEnabledAsync()
            };
        }
        /// <summary>
        /// Three strings written unchanged at application level; input must be non-null.
        /// </summary>
        private async Task UpdateHostBillingSettingsAsync(HostBillingSettingsEditDto input)
        {
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.HostManagement.BillingLegalName, input.LegalName);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.HostManagement.BillingAddress, input.Address);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.HostManagement.BillingTaxVatNumber, input.TaxVatNo);
        }

        /// <summary>
        /// Writes the cached quick theme select flag; because UpdateAllSettings calls this after
        /// UpdateUserManagementSettingsAsync, this value replaces the one written there.
        /// </summary>
        private async Task UpdateOtherSettingsAsync(OtherSettingsEditDto input)
        {
            await TenantSettingsCache.UpdateQuickThemeSelectEnabledAsync(input.IsQuickThemeSelectEnabled);
        }

        /// <summary>
        /// IsEnabled goes through IsTrue, a scoped read, while the two integer limits are read at
        /// application level only; the updater writes all three at application level.
        /// </summary>
        private async Task<UserLockOutSettingsEditDto> GetUserLockOutSettingsAsync()
        {
            return new UserLockOutSettingsEditDto
            {
                IsEnabled = await IsTrue(AppSettings.UserManagement.UserLockOut.IsEnabled),
                MaxFailedAccessAttemptsBeforeLockout = await SettingManager.GetSettingValueForApplicationAsync<int>(
                    AppSettings.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout
                ),
                DefaultAccountLockoutSeconds = await SettingManager.GetSettingValueForApplicationAsync<int>(
                    AppSettings.UserManagement.UserLockOut.DefaultAccountLockoutSeconds
                )
            };
        }

        /// <summary>
        /// Writes the lockout switch as "true" or "false" and the two integers as digit strings,
        /// for example 5 attempts becomes "5" and 300 seconds becomes "300".
        /// </summary>
        private async Task UpdateUserLockOutSettingsAsync(UserLockOutSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.UserLockOut.IsEnabled,
                settings.IsEnabled.ToString().ToLower()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout,
                settings.MaxFailedAccessAttemptsBeforeLockout.ToString()
            );
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.UserLockOut.DefaultAccountLockoutSeconds,
                settings.DefaultAccountLockoutSeconds.ToString()
            );
        }

        /// <summary>
        /// Per-provider two-factor switches, read through the scoped lookup; the master two-factor
        /// switch is read separately in the user management section.
        /// </summary>
        private async Task<TwoFactorLoginSettingsEditDto> GetTwoFactorLoginSettingsAsync()
        {
            return new TwoFactorLoginSettingsEditDto
            {
                IsGoogleAuthenticatorEnabled =
                    await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.TwoFactorLogin
                        .IsGoogleAuthenticatorEnabled),
                IsEmailProviderEnabled =
                    await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.TwoFactorLogin.IsEmailProviderEnabled),
                IsSmsProviderEnabled =
                    await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.TwoFactorLogin.IsSmsProviderEnabled),
            };
        }

        /// <summary>
        /// Writes the three provider switches as "true" or "false" at application level,
        /// independent of the master switch written in the user management section.
        /// </summary>
        private async Task UpdateTwoFactorLoginSettingsAsync(TwoFactorLoginSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.TwoFactorLogin.IsGoogleAuthenticatorEnabled,
                settings.IsGoogleAuthenticatorEnabled.ToString().ToLower()
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.TwoFactorLogin.IsEmailProviderEnabled,
                settings.IsEmailProviderEnabled.ToString().ToLower()
            );

            await SettingManager.ChangeSettingForApplicationAsync(
                AppSettings.UserManagement.TwoFactorLogin.IsSmsProviderEnabled,
                settings.IsSmsProviderEnabled.ToString().ToLower()
            );
        }
        
        /// <summary>
        /// Reads the switch and credentials of each of the six external login provider groups
        /// through the scoped lookup, awaiting each field in order. Secrets such as AppSecret and
        /// ClientSecret are read with the same string call as the identifiers and placed in the
        /// DTO.
        /// </summary>
        private async Task<ExternalLoginProviderSettingsEditDto> GetExternalLoginProviderSettings()
        {
            return new ExternalLoginProviderSettingsEditDto
            {
                Facebook = new FacebookExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.Facebook.IsEnabled),
                    AppId = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Facebook.AppId),
                    AppSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Facebook.AppSecret),
                },
                Google = new GoogleExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.Google.IsEnabled),
                    ClientId = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Google.ClientId),
                    ClientSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Google.ClientSecret),
                    UserInfoEndpoint = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Google.UserInfoEndpoint)
                },
                Microsoft = new MicrosoftExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.Microsoft.IsEnabled),
                    ApplicationId = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Microsoft.ApplicationId),
                    ApplicationSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Microsoft.ApplicationSecret),
                    Tenant = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Microsoft.Tenant),
                },
                Twitter = new TwitterExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.Twitter.IsEnabled),
                    ConsumerKey = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Twitter.ConsumerKey),
                    ConsumerSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.Twitter.ConsumerSecret),
                },
                OpenIdConnect = new GenericOpenIdConnectExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.OpenIdConnect.IsEnabled),
                    ClientId = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientId),
                    ClientSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientSecret),
                    Authority = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.Authority),
                    LoginUrl = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.LoginUrl),
                    LogoutUrl = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutUrl),
                    LogoutRedirectUrl = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutRedirectUrl)
                },
                WsFederation = new WsFederationExternalLoginProviderSettingsEditDto
                {
                    IsEnabled = await SettingManager.GetSettingValueAsync<bool>(AppSettings.ExternalLoginProvider.WsFederation.IsEnabled),
                    ClientId = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.WsFederation.ClientId),
                    ClientSecret = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.WsFederation.ClientSecret),
                    Authority = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.WsFederation.Authority),
                    MetaDataAddress = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.WsFederation.MetaDataAddress),
                    Wtrealm = await SettingManager.GetSettingValueAsync<string>(AppSettings.ExternalLoginProvider.WsFederation.Wtrealm),
                }
            };
        }
        
        /// <summary>
        /// Writes each provider group at application level; every group in input must be non-null
        /// since its members are read directly. The IsEnabled switches use bool.ToString() without
        /// lowering, so they are stored as "True" or "False", unlike the lower-case flags in the
        /// other sections. String fields are passed as received.
        /// </summary>
        private async Task UpdateExternalLoginProviderSettingsAsync(ExternalLoginProviderSettingsEditDto input)
        {
            //Facebook
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Facebook.IsEnabled, input.Facebook.IsEnabled.ToString());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Facebook.AppId, input.Facebook.AppId);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Facebook.AppSecret, input.Facebook.AppSecret);
            //Google
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Google.IsEnabled, input.Google.IsEnabled.ToString());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Google.ClientId, input.Google.ClientId);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Google.ClientSecret, input.Google.ClientSecret);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Google.UserInfoEndpoint, input.Google.UserInfoEndpoint);
            //Microsoft
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Microsoft.IsEnabled, input.Microsoft.IsEnabled.ToString());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Microsoft.ApplicationId, input.Microsoft.ApplicationId);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Microsoft.ApplicationSecret, input.Microsoft.ApplicationSecret);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Microsoft.Tenant, input.Microsoft.Tenant);
            //Twitter
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Twitter.IsEnabled, input.Twitter.IsEnabled.ToString());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Twitter.ConsumerKey, input.Twitter.ConsumerKey);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.Twitter.ConsumerSecret, input.Twitter.ConsumerSecret);
            //OpenIdConnect
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.IsEnabled, input.OpenIdConnect.IsEnabled.ToString());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientId, input.OpenIdConnect.ClientId);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.ClientSecret, input.OpenIdConnect.ClientSecret);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.Authority, input.OpenIdConnect.Authority);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.LoginUrl, input.OpenIdConnect.LoginUrl);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutUrl, input.OpenIdConnect.LogoutUrl);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.OpenIdConnect.LogoutRedirectUrl, input.OpenIdConnect.LogoutRedirectUrl);
            //WsFederation
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.IsEnabled, input.WsFederation.IsEnabled.ToString());   
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.ClientId, input.WsFederation.ClientId);   
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.ClientSecret, input.WsFederation.ClientSecret);   
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.Authority, input.WsFederation.Authority);   
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.MetaDataAddress, input.WsFederation.MetaDataAddress);   
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ExternalLoginProvider.WsFederation.Wtrealm, input.WsFederation.Wtrealm);   
        }

        /// <summary>
        /// Thin wrapper over the scoped typed read; in this class only GetUserLockOutSettingsAsync
        /// calls it.
        /// </summary>
        private async Task<bool> IsTrue(string settingName)
        {
            return await SettingManager.GetSettingValueAsync<bool>(settingName);
        }

        #endregion
    }
}
