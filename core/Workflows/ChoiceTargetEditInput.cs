/*
 * Input for one target of a choice: a step id, a reference type and id, and optional ids for a
 * definition unit and a job organization unit.
 */
namespace Peltafen.Compliance.Workflows
{
    public class ChoiceTargetEditInput
    {
        public string Id { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public long? WorkflowDefinitionOUId { get; set; }

        public string StepId { get; set; }

        public string ReferenceType { get; set; }

        public string ReferenceId { get; set; }

        public long? JobOrganizationUnitId { get; set; }
    }
}
