/*
 * A chat message's text with a tenant id and a user id.
 */
namespace Peltafen.Compliance.Web.Chat
{
    public class SendChatMessageInput
    {
        public int? TenantId { get; set; }

        public long UserId { get; set; }

        public string Message { get; set; }
    }
}
