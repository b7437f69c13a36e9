using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// A maintenance run requested for a tenant.
    /// </summary>
    public class MaintenanceHistory : Entity<long>
    {
        public DateTime StartDate { get; set; }

        public int TargetTenantId { get; set; }

        public string MaintenanceType { get; set; }

        public string Description { get; set; }

        public MaintenanceStatus Status { get; set; }
    }
}
