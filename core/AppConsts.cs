/*
 * Application-wide defaults: the theme name, the initial admin names and a 30-day trial length.
 */
namespace Peltafen.Compliance
{
    public class AppConsts
    {
        public const string DefaultTheme = "default";

        public const string DefaultAdminName = "admin";

        public const string DefaultAdminSurname = "admin";

        public const string DefaultAdminUserName = "admin";

        public const int DefaultTrialDayCount = 30;
    }
}
