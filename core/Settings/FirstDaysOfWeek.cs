/*
 * Sets the first day of the week. The values match the standard DayOfWeek numbers for Sunday and
 * Monday.
 */
namespace Peltafen.Compliance.Settings
{
    public enum FirstDaysOfWeek
    {
        Sunday = 0,
        Monday = 1
    }
}
