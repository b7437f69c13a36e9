/*
 * Pushes chat events to a user over SignalR. Both public methods pass a client method name and a
 * payload to SendToUserAsync. It looks up every online chat connection of the user and sends to
 * each one in turn. A user with no online connection gets nothing, and no error is raised.
 */
using System;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.RealTime;
using Microsoft.AspNetCore.SignalR;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;

namespace Peltafen.Compliance.Web.Chat
{
    /// <summary>
    /// Sends chat events to every chat hub connection of a user.
    /// </summary>
    public class SignalRChatCommunicator : IChatCommunicator, ITransientDependency
    {
        private readonly IHubContext<ChatHub> _chatHub;
        private readonly IOnlineClientManager<ChatChannel> _onlineClientManager;

        public SignalRChatCommunicator(IHubContext<ChatHub> chatHub, IOnlineClientManager<ChatChannel> onlineClientManager)
        {
            _chatHub = chatHub;
            _onlineClientManager = onlineClientManager;
        }

        public Task SendMessageToUser(UserIdentifier user, ChatMessageDto message)
        {
            return SendToUserAsync(user, "getChatMessage", message);
        }

        public Task SendReadStateChangeToUser(UserIdentifier user, UserIdentifier friend, DateTime readTime)
        {
            // The payload is an anonymous object with the friend's tenant id, the friend's user id
            // and the read time. SignalR's JSON protocol serializes it with camel-cased names by
            // default.
            return SendToUserAsync(user, "getReadStateChange", new { friend.TenantId, friend.UserId, readTime });
        }

        private async Task SendToUserAsync(UserIdentifier user, string method, object argument)
        {
            foreach (var client in await _onlineClientManager.GetAllByUserIdAsync(user))
            {
                // Sends are awaited one after another, so a failure on one connection stops the
                // sends to the rest.
                await _chatHub.Clients.Client(client.ConnectionId).SendAsync(method, argument);
            }
        }
    }
}
