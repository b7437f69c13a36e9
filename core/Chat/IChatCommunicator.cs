using System;
using System.Threading.Tasks;
using Abp;
using Peltafen.Compliance.Chat.Dto;

namespace Peltafen.Compliance.Chat
{
    public interface IChatCommunicator
    {
        Task SendMessageToUser(UserIdentifier user, ChatMessageDto message);

        /// <summary>
        /// Tells the user that the friend has read the user's messages.
        /// </summary>
        Task SendReadStateChangeToUser(UserIdentifier user, UserIdentifier friend, DateTime readTime);
    }
}
