/*
 * Names the other user, by id and nullable tenant id, whose unread messages are to be marked read.
 */
namespace Peltafen.Compliance.Chat.Dto
{
    public class MarkAllUnreadMessagesOfUserAsReadInput
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }
    }
}
