/*
 * Carries a choice's editable values together with its step and definition ids. Targets starts
 * empty, so an input that arrives without targets still has a list rather than null.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Workflows
{
    public class ChoiceEditInput
    {
        public string Id { get; set; }

        public string StepId { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public string ChoiceLabel { get; set; }

        public bool AllowMultipleTargetsUserAssignments { get; set; }

        public string TargetReferenceType { get; set; }

        public string TargetReferenceId { get; set; }

        public string ForegroundColor { get; set; }

        public string BackgroundColor { get; set; }

        public string IconPath { get; set; }

        public List<ChoiceTargetEditInput> Targets { get; set; } = new List<ChoiceTargetEditInput>();
    }
}
