/*
 * Groups a time zone identifier constant under BaseCompanies.TimeZone for code that needs one
 * fixed zone.
 */
namespace Peltafen.Compliance
{
    public static class BaseCompanies
    {
        public static class TimeZone
        {
            public const string FLORIDA = "America/New_York";
        }
    }
}
