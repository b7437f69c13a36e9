/*
 * Sends a chat message in a fixed order: tenant feature check, friendship and block checks, insert
 * and save, then a push to both users' clients. Every check throws a localized
 * UserFriendlyException before any row is written.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.UI;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Friendships;

namespace Peltafen.Compliance.Chat
{
    /// <summary>
    /// Stores a message from one friend to another, one row a message in the sender's tenant, and hands it
    /// to both users' chat clients.
    /// </summary>
    public class ChatMessageManager : ComplianceServiceBase, IChatMessageManager, ITransientDependency
    {
        private readonly IRepository<ChatMessage, long> _chatMessageRepository;
        private readonly IFriendshipManager _friendshipManager;
        private readonly IChatFeatureChecker _chatFeatureChecker;
        private readonly IChatCommunicator _chatCommunicator;

        public ChatMessageManager(
            IRepository<ChatMessage, long> chatMessageRepository,
            IFriendshipManager friendshipManager,
            IChatFeatureChecker chatFeatureChecker,
            IChatCommunicator chatCommunicator)
        {
            _chatMessageRepository = chatMessageRepository;
            _friendshipManager = friendshipManager;
            _chatFeatureChecker = chatFeatureChecker;
            _chatCommunicator = chatCommunicator;
        }

        [UnitOfWork]
        public virtual async Task<ChatMessage> SendMessageAsync(UserIdentifier sender, UserIdentifier receiver, string message)
        {
            // Runs first, so a tenant pair without the needed chat features fails before any
            // friendship lookup.
            _chatFeatureChecker.CheckChatFeatures(sender.TenantId, receiver.TenantId);

            var senderFriendship = await _friendshipManager.GetFriendshipOrNullAsync(sender, receiver);
            // The sender must hold a friendship toward the receiver; without one the message is
            // refused.
            if (senderFriendship == null)
            {
                throw new UserFriendlyException(L("ChatUserIsNotYourFriend"));
            }

            // The reverse friendship may not exist, and the null-conditional then yields null,
            // which is not Blocked. So only an explicit block on either side stops the message.
            // Example: a sender row that is not blocked and no receiver row lets the message
            // through.
            var receiverFriendship = await _friendshipManager.GetFriendshipOrNullAsync(receiver, sender);
            if (senderFriendship.State == FriendshipState.Blocked || receiverFriendship?.State == FriendshipState.Blocked)
            {
                throw new UserFriendlyException(L("ChatUserIsBlocked"));
            }

            var chatMessage = new ChatMessage
            {
                UserId = sender.UserId,
                TenantId = sender.TenantId,
                TargetUserId = receiver.UserId,
                TargetTenantId = receiver.TenantId,
                Message = message,
                ReceiverReadState = ChatMessageReadState.Unread
            };

            // Switches the unit of work to the sender's tenant for the insert, so the row is
            // written in that tenant even when the receiver is in another.
            using (UnitOfWorkManager.Current.SetTenantId(sender.TenantId))
            {
                await _chatMessageRepository.InsertAsync(chatMessage);
                // Saving here makes the database assign the message id, which the DTO mapped below
                // then carries.
                await UnitOfWorkManager.Current.SaveChangesAsync();
            }

            var messageDto = ObjectMapper.Map<ChatMessageDto>(chatMessage);
            await _chatCommunicator.SendMessageToUser(receiver, messageDto);
            // The same DTO goes to the sender after the receiver, with identical content.
            await _chatCommunicator.SendMessageToUser(sender, messageDto);
            return chatMessage;
        }
    }
}
