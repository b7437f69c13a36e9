/*
 * Headline counts for the dashboard; the request type has no members, so callers send an empty
 * object.
 */
namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class GetTopStatsInput
    {
    }

    public class TopStatsData
    {
        public int PublishedCourses { get; set; }

        public int ActiveCourses { get; set; }

        public int TotalRegistrations { get; set; }

        public int RegisteredStudents { get; set; }
    }
}
