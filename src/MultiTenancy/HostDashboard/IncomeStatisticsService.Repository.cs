/*
 * Gives the income statistics service its dashboard repository through the constructor, kept in a
 * read-only field.
 */
namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public partial class IncomeStatisticsService
    {
        private readonly IDashboardRepository _dashboardRepository;

        public IncomeStatisticsService(IDashboardRepository dashboardRepository)
        {
            _dashboardRepository = dashboardRepository;
        }
    }
}
