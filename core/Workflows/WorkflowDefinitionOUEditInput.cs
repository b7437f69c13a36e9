/*
 * Input naming a definition, an organization unit and the ouLevel at which to link them.
 */
namespace Peltafen.Compliance.Workflows
{
    public class WorkflowDefinitionOUEditInput
    {
        public string Id { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public long OrganizationUnitId { get; set; }

        public ouLevel Level { get; set; }
    }
}
