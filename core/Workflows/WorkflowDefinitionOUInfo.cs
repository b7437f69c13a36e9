namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A unit of a definition or step: Id is the organization unit's id.
    /// </summary>
    public class WorkflowDefinitionOUInfo
    {
        public long Id { get; set; }

        public ouLevel Level { get; set; }

        public int TargetLevel { get; set; }
    }
}
