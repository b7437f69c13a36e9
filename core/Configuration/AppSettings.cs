using Abp.Notifications;

namespace Peltafen.Compliance.Configuration
{
    public static class AppSettings
    {
        public static class UiManagement
        {
            public const string Theme = "App.UiManagement.Theme";
        }

        public static class UserManagement
        {
            public const string EnableGoogleAuthenticator = "App.UserManagement.EnableGoogleAuthenticator";

            public static class Notification
            {
                public const string ReceiveNotifications = NotificationSettingNames.ReceiveNotifications;
            }
        }

        public static class Gdpr
        {
            public const string CollectedDataFormat = "App.Gdpr.CollectedDataFormat";
        }
    }
}
