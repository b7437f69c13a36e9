/*
 * Wraps the list of auditing stats services offered for display.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Auditing.Dto
{
    public class AuditingHubDto
    {
        public List<AuditingStatsServiceInfo> AuditingStatsServices { get; set; }
    }
}
