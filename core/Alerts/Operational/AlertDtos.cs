/*
 * Read DTOs for alerts: one mapped from an Alert entity, and one naming an attached file.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Alerts.Operational
{
    /// <summary>
    /// AutoMapper fills this from Alert by matching member names.
    /// </summary>
    [AutoMapFrom(typeof(Alert))]
    public class AlertDto : EntityDto<long>
    {
        public DateTime CreationTime { get; set; }

        public long? RuleId { get; set; }

        public string RuleName { get; set; }

        public long? CustomerId { get; set; }

        public bool IsViolation { get; set; }

        public string WorkflowInstanceId { get; set; }
    }

    public class AlertAttachmentDto
    {
        public string FileName { get; set; }

        public string Description { get; set; }
    }
}
