namespace Peltafen.Compliance.Queues.NorthStar.Events
{
    /// <summary>
    /// A workflow instance was started.
    /// </summary>
    public class StartWorkflowEvent : IApplicationEvent
    {
        public int TenantId { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public string InstanceId { get; set; }

        public string Code { get; set; }
    }
}
