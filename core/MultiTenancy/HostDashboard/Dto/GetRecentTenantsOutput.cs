/*
 * Newly created tenants for the host dashboard, each with an id, a name and a creation time.
 */
using System;
using System.Collections.Generic;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class GetRecentTenantsOutput
    {
        public List<RecentTenant> RecentTenants { get; set; }
    }

    public class RecentTenant
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
