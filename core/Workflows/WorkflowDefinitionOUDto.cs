/*
 * Link between a definition and an organization unit at a given ouLevel, mapped from
 * WorkflowDefinitionOU, with a string id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(WorkflowDefinitionOU))]
    public class WorkflowDefinitionOUDto : EntityDto<string>
    {
        public string WorkflowDefinitionId { get; set; }

        public long OrganizationUnitId { get; set; }

        public ouLevel Level { get; set; }
    }
}
