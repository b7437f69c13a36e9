/*
 * Names a definition by id and the status to give it.
 */
namespace Peltafen.Compliance.Workflows
{
    public class WorkflowDefinitionApprovalEditInput
    {
        public string Id { get; set; }

        public WorkflowDefinitionStatus Status { get; set; }
    }
}
