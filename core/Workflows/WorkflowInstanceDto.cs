/*
 * Carries a workflow instance to callers. AutoMapper fills its same-named properties from a
 * WorkflowInstance entity, and EntityDto<string> supplies a string Id. The mapping runs only from
 * the entity to this type, never back.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(WorkflowInstance))]
    public class WorkflowInstanceDto : EntityDto<string>
    {
        public string WorkflowCode { get; set; }

        public string Description { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public PriorityType Priority { get; set; }

        public string Notes { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string ExpirationObservation { get; set; }

        public string AttachmentNumber { get; set; }

        public WorkflowInstanceStatus Status { get; set; }

        public DateTime? CompletedAt { get; set; }
    }
}
