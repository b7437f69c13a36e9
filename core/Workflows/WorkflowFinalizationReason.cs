using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// Why an instance was closed by force.
    /// </summary>
    public class WorkflowFinalizationReason : Entity<long>
    {
        public virtual string InstanceId { get; set; }

        public virtual WorkflowInstance Instance { get; set; }

        public virtual string FinalizationReason { get; set; }
    }
}
