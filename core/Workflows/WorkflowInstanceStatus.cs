/*
 * The two states a workflow instance can be in: open or finalized.
 */
namespace Peltafen.Compliance.Workflows
{
    public enum WorkflowInstanceStatus
    {
        Open,
        Finalized
    }
}
