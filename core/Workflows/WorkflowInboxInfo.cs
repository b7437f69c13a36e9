using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The inbox row of a started instance: whose inbox (tenant and user) it reached.
    /// </summary>
    public class WorkflowInboxInfo : Entity<long>
    {
        public virtual string WorkflowDefinitionId { get; set; }

        public virtual int ToTenantId { get; set; }

        public virtual long ToUserId { get; set; }

        public virtual string OriginWorkflowInstanceId { get; set; }
    }
}
