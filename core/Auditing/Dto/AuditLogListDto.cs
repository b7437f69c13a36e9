/*
 * Audit log row for list views, filled by AutoMapper from the framework's AuditLog by matching
 * member names. It carries who acted, through which service and method, when and for how long,
 * from which client, and any exception text.
 */
using System;
using Abp.Auditing;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Auditing.Dto
{
    [AutoMapFrom(typeof(AuditLog))]
    public class AuditLogListDto
    {
        public string UserName { get; set; }

        public string ImpersonatorTenancyName { get; set; }

        public string ImpersonatorUserName { get; set; }

        public string ServiceName { get; set; }

        public string MethodName { get; set; }

        public DateTime ExecutionTime { get; set; }

        public int ExecutionDuration { get; set; }

        public string ClientIpAddress { get; set; }

        public string ClientName { get; set; }

        public string BrowserInfo { get; set; }

        public string Exception { get; set; }
    }
}
