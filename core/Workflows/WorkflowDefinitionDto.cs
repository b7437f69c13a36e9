/*
 * A definition as listed or queried, mapped from WorkflowDefinition by AutoMapper, with a string
 * id from EntityDto and its steps as StepDto. Steps has no initializer, so it stays null until
 * filled.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(WorkflowDefinition))]
    public class WorkflowDefinitionDto : EntityDto<string>
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public WorkflowDefinitionStatus Status { get; set; }

        public string InitialStepId { get; set; }

        public int? FileTypeId { get; set; }

        public string EventTypeId { get; set; }

        public List<StepDto> Steps { get; set; }
    }
}
