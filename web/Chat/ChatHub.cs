using System.Threading.Tasks;
using Abp;
using Abp.AspNetCore.SignalR.Hubs;
using Abp.RealTime;
using Abp.UI;
using Peltafen.Compliance.Chat;

namespace Peltafen.Compliance.Web.Chat
{
    /// <summary>
    /// The chat clients connect here (/signalr-chat); a message to a friend goes through SendMessage.
    /// </summary>
    public class ChatHub : OnlineClientHubBase
    {
        private readonly IChatMessageManager _chatMessageManager;

        public ChatHub(IOnlineClientManager<ChatChannel> onlineClientManager, IOnlineClientInfoProvider clientInfoProvider, IChatMessageManager chatMessageManager)
            : base(onlineClientManager, clientInfoProvider)
        {
            _chatMessageManager = chatMessageManager;
        }

        /// <summary>
        /// Returns an empty string when the message is sent, else why it was refused.
        /// </summary>
        public async Task<string> SendMessage(SendChatMessageInput input)
        {
            var sender = Context.ToUserIdentifier();
            var receiver = new UserIdentifier(input.TenantId, input.UserId);
            try
            {
                await _chatMessageManager.SendMessageAsync(sender, receiver, input.Message);
                return string.Empty;
            }
            catch (UserFriendlyException ex)
            {
                return ex.Message;
            }
        }
    }
}
