/*
 * List request with no members, so it carries no filter or paging.
 */
namespace Peltafen.Compliance.Workflows
{
    public class WorkflowDefinitionListInput
    {
    }
}
