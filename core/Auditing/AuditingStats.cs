/*
 * Stats for one auditing service: display texts, an image and a link, and record totals keyed by
 * name.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Auditing
{
    public class AuditingStats
    {
        public AuditingStats()
        {
        }

        public AuditingStats(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string LinkUrl { get; set; }

        /// <summary>
        /// Null until something sets it, because neither constructor fills it.
        /// </summary>
        public Dictionary<string, long> TotalRecordCounts { get; set; }
    }
}
