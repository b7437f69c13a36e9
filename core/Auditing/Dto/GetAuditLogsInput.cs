/*
 * Paged audit log filter: a date range, user, service and method names, duration bounds and a flag
 * for exceptions. Each field is nullable or a string, so it can be left unset.
 */
using System;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Auditing.Dto
{
    public class GetAuditLogsInput : PagedResultRequestDto
    {
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string UserName { get; set; }

        public string ServiceName { get; set; }

        public string MethodName { get; set; }

        public int? MinExecutionDuration { get; set; }

        public int? MaxExecutionDuration { get; set; }

        public bool? HasException { get; set; }
    }
}
