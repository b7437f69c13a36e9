/*
 * Holds the auditing service's statistics services, injected as one sequence through the
 * constructor, and a name constant equal to the class's own name.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Auditing
{
    public partial class AuditingApplicationService
    {
        private const string AuditingStatsName = nameof(AuditingApplicationService);

        private readonly IEnumerable<IAuditingStatsService> _auditingStatsServices;

        public AuditingApplicationService(IEnumerable<IAuditingStatsService> auditingStatsServices)
        {
            _auditingStatsServices = auditingStatsServices;
        }
    }
}
