/*
 * Leader inbox filter: the user inbox filter plus an optional user id.
 */
namespace Peltafen.Compliance.Workflows.Inbox
{
    public class GetInboxForLeaderInput : GetInboxInput
    {
        public long? UserId { get; set; }
    }
}
