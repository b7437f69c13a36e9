/*
 * Input naming one job by JobId and a user, by nullable id and by name.
 */
namespace Peltafen.Compliance.Workflows.Inbox
{
    public class JobUserAssignInput
    {
        public long JobId { get; set; }

        public long? UserId { get; set; }

        public string UserName { get; set; }
    }
}
