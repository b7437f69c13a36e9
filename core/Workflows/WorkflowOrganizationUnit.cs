namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The unit a job of an Organization step is for.
    /// </summary>
    public class WorkflowOrganizationUnit
    {
        public long OrganizationUnitId { get; set; }
    }
}
