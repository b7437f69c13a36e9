/*
 * Setting name under which the first day of the week is stored.
 */
namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public static class LocalizationSettingNames
    {
        public const string FirstDayOfWeek = "App.Localization.FirstDayOfWeek";
    }
}
