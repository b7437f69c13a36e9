/*
 * The states an agent task can be in.
 */
namespace Peltafen.Compliance.Agent
{
    public enum TaskState
    {
        Enqueued,
        Executing,
        Finished,
        Faulted,
        Aborted
    }
}
