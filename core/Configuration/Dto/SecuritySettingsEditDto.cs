/*
 * Shapes the security part of the settings page: the password complexity choice, lockout and the
 * two-factor provider flags. It carries both PasswordComplexity and DefaultPasswordComplexity, and
 * UseDefaultPasswordComplexitySettings mirrors the key of the same name.
 */
using Peltafen.Compliance.Security;

namespace Peltafen.Compliance.Configuration.Dto
{
    public class SecuritySettingsEditDto
    {
        public bool UseDefaultPasswordComplexitySettings { get; set; }

        public PasswordComplexitySetting PasswordComplexity { get; set; }

        public PasswordComplexitySetting DefaultPasswordComplexity { get; set; }

        public UserLockOutSettingsEditDto UserLockOut { get; set; }

        public TwoFactorLoginSettingsEditDto TwoFactorLogin { get; set; }
    }

    public class UserLockOutSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public int MaxFailedAccessAttemptsBeforeLockout { get; set; }

        public int DefaultAccountLockoutSeconds { get; set; }
    }

    /// <summary>
    /// Holds only the three provider flags. The overall two-factor switch has no field here;
    /// HostUserManagementSettingsEditDto has IsTwoFactorLoginEnabled instead.
    /// </summary>
    public class TwoFactorLoginSettingsEditDto
    {
        public bool IsGoogleAuthenticatorEnabled { get; set; }

        public bool IsEmailProviderEnabled { get; set; }

        public bool IsSmsProviderEnabled { get; set; }
    }

    /// <summary>
    /// SecuritySettingsEditDto does not reference this type. HostUserManagementSettingsEditDto
    /// carries it as SessionTimeOutSettings.
    /// </summary>
    public class SessionTimeOutSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public int TimeOutSecond { get; set; }

        public int ShowTimeOutNotificationSecond { get; set; }

        public bool ShowLockScreenWhenTimedOut { get; set; }
    }
}
