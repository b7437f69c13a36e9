/*
 * Tenants whose subscriptions run out soon, each with an id, a name and a count of days left.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class GetExpiringTenantsOutput
    {
        public List<ExpiringTenant> ExpiringTenants { get; set; }
    }

    public class ExpiringTenant
    {
        public int TenantId { get; set; }

        public string TenantName { get; set; }

        public int RemainingDayCount { get; set; }
    }
}
