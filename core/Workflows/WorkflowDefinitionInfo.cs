using System.Collections.Generic;
using System.Linq;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A definition as the engine reads it, with its units, steps and choices.
    /// </summary>
    public class WorkflowDefinitionInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public WorkflowDefinitionStatus Status { get; set; }

        public string InitialStepId { get; set; }

        public int TenantId { get; set; }

        public int? FileTypeId { get; set; }

        public FileType FileType { get; set; }

        public string EventTypeId { get; set; }

        public EventType EventType { get; set; }

        public List<WorkflowDefinitionOUInfo> OrganizationUnits { get; set; } = new List<WorkflowDefinitionOUInfo>();

        public List<StepInfo> Steps { get; set; } = new List<StepInfo>();

        public List<ChoiceInfo> Choices { get; set; } = new List<ChoiceInfo>();

        /// <summary>
        /// The initial step (the definition's InitialStepId, or the step marked initial).
        /// </summary>
        public StepInfo FirstStep => Steps.FirstOrDefault(s => s.Id == InitialStepId) ?? Steps.FirstOrDefault(s => s.IsInitialStep);
    }
}
