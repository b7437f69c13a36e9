// Stand-in for Abp.Zero's setting names.
namespace Abp.Zero.Configuration
{
    public static class AbpZeroSettingNames
    {
        /// <summary>
        /// Only the password complexity and lockout names are here; ABP's class defines more user
        /// management settings, such as email confirmation.
        /// </summary>
        public static class UserManagement
        {
            public static class PasswordComplexity
            {
                public const string RequiredLength = "Abp.Zero.UserManagement.PasswordComplexity.RequiredLength";
                public const string RequireNonAlphanumeric = "Abp.Zero.UserManagement.PasswordComplexity.RequireNonAlphanumeric";
                public const string RequireLowercase = "Abp.Zero.UserManagement.PasswordComplexity.RequireLowercase";
                public const string RequireUppercase = "Abp.Zero.UserManagement.PasswordComplexity.RequireUppercase";
                public const string RequireDigit = "Abp.Zero.UserManagement.PasswordComplexity.RequireDigit";
            }

            public static class UserLockOut
            {
                public const string IsEnabled = "Abp.Zero.UserManagement.UserLockOut.IsEnabled";
                public const string MaxFailedAccessAttemptsBeforeLockout = "Abp.Zero.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout";
                public const string DefaultAccountLockoutSeconds = "Abp.Zero.UserManagement.UserLockOut.DefaultAccountLockoutSeconds";
            }
        }
    }
}
