using AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// An input without an id makes a new row under the id its entity makes; a choice's targets are
    /// saved one by one; a unit's Id in the infos is its organization unit's id.
    /// </summary>
    public class WorkflowsMapperProfile : Profile
    {
        public WorkflowsMapperProfile()
        {
            CreateMap<WorkflowDefinitionEditInput, WorkflowDefinition>().ForMember(d => d.Id, o => o.Condition(s => s.Id != null));
            CreateMap<WorkflowDefinitionOUEditInput, WorkflowDefinitionOU>().ForMember(d => d.Id, o => o.Condition(s => s.Id != null));
            CreateMap<StepEditInput, Step>().ForMember(d => d.Id, o => o.Condition(s => s.Id != null));
            CreateMap<ChoiceEditInput, Choice>()
                .ForMember(d => d.Id, o => o.Condition(s => s.Id != null))
                .ForMember(d => d.OriginId, o => o.MapFrom(s => s.StepId))
                .ForMember(d => d.Targets, o => o.Ignore());
            CreateMap<ChoiceTargetEditInput, ChoiceTarget>().ForMember(d => d.Id, o => o.Condition(s => s.Id != null));

            CreateMap<WorkflowDefinition, WorkflowDefinitionInfo>().ForMember(d => d.OrganizationUnits, o => o.MapFrom(s => s.WorkflowDefinitionOUs));
            CreateMap<WorkflowDefinitionOU, WorkflowDefinitionOUInfo>().ForMember(d => d.Id, o => o.MapFrom(s => s.OrganizationUnitId));
            CreateMap<Step, StepInfo>();
            CreateMap<Choice, ChoiceInfo>().ForMember(d => d.AllowMultipleTargetUserAssignments, o => o.MapFrom(s => s.AllowMultipleTargetsUserAssignments));
        }
    }
}
