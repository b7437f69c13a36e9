/*
 * Selects messages exchanged with TargetUserId, with an optional MinMessageId that is null when
 * not given.
 */
namespace Peltafen.Compliance.Chat.Dto
{
    public class GetUserChatMessagesInput
    {
        public long TargetUserId { get; set; }

        public long? MinMessageId { get; set; }
    }
}
