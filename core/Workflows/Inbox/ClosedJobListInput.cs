/*
 * Filter for closed jobs: one organization unit and a count of days.
 */
namespace Peltafen.Compliance.Workflows.Inbox
{
    public class ClosedJobListInput
    {
        public long OrganizationUnitId { get; set; }

        public int CountDaysBeforeDate { get; set; }
    }
}
