/*
 * Draft is 0 and the default; Finalized is 1.
 */
namespace Peltafen.Compliance.Workflows
{
    public enum WorkflowDefinitionStatus
    {
        Draft,
        Finalized
    }
}
