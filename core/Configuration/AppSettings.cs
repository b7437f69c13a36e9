namespace Peltafen.Compliance.Configuration
{
    public static class AppSettings
    {
        public static class UiManagement
        {
            public const string Theme = "App.UiManagement.Theme";
        }
    }
}
