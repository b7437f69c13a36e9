/*
 * Display data for one auditing stats service, plus an integer Order.
 */
namespace Peltafen.Compliance.Auditing.Dto
{
    public class AuditingStatsServiceInfo
    {
        public string ServiceName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string LinkUrl { get; set; }

        public int Order { get; set; }
    }
}
