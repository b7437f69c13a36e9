// Stand-in for Abp.ZeroCore's audit log entity: one row an audited call.
using System;
using Abp.Domain.Entities;

namespace Abp.Auditing
{
    /// <summary>
    /// Unlike Abp.ZeroCore's audit log, this stub has no Parameters, ReturnValue or CustomData
    /// columns.
    /// </summary>
    public class AuditLog : Entity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual long? UserId { get; set; }

        public virtual string ServiceName { get; set; }

        public virtual string MethodName { get; set; }

        public virtual DateTime ExecutionTime { get; set; }

        public virtual int ExecutionDuration { get; set; }

        public virtual string ClientIpAddress { get; set; }

        public virtual string ClientName { get; set; }

        public virtual string BrowserInfo { get; set; }

        public virtual string Exception { get; set; }

        public virtual long? ImpersonatorUserId { get; set; }

        public virtual int? ImpersonatorTenantId { get; set; }
    }
}
