/*
 * Input for listing task statuses; it carries no filters or paging.
 */
namespace Peltafen.Compliance.Agent
{
    public class TaskStatusListInput
    {
    }
}
