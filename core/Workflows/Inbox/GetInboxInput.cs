namespace Peltafen.Compliance.Workflows.Inbox
{
    /// <summary>
    /// A unit's inbox, of the jobs in one status (EventType, a JobStatus value) or all.
    /// </summary>
    public class GetInboxInput
    {
        public long OrganizationUnitId { get; set; }

        public int? EventType { get; set; }
    }
}
