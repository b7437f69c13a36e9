/*
 * Grouping interval for dashboard charts; values start at 1, so 0 names none.
 */
namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public enum ChartDateInterval
    {
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
