/*
 * Names a step, its definition and an organization unit, for setting the initial step.
 */
namespace Peltafen.Compliance.Workflows
{
    public class SetInitialStepEditInput
    {
        public string Id { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public long OrganizationUnitId { get; set; }
    }
}
