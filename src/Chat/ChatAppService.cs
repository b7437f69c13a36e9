/*
 * Serves chat data for the logged-in user: the friend list with unread counts and online state,
 * the message history with one other user, and marking a sender's messages as read. Each method
 * turns off the MayHaveTenant filter so that messages from any tenant are visible, and it then
 * filters by user and tenant ids itself. Marking as read updates messages in batches under each
 * message's tenant, saves, and then notifies the other user through the chat communicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Collections.Extensions;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq.Extensions;
using Abp.RealTime;
using Abp.Runtime.Session;
using Abp.Threading;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Friendships.Cache;
using Peltafen.Compliance.Friendships.Dto;

namespace Peltafen.Compliance.Chat
{
    [AbpAuthorize]
    public class ChatAppService : ComplianceAppServiceBase, IChatAppService
    {
        private IRepository<ChatMessage, long> ChatMessageRepository { get; }

        private IUserFriendsCache UserFriendsCache { get; }

        private IOnlineClientManager<ChatChannel> OnlineClientManager { get; }

        private IChatCommunicator ChatCommunicator { get; }

        public ChatAppService(IRepository<ChatMessage, long> chatMessageRepository, IUserFriendsCache userFriendsCache,
                              IOnlineClientManager<ChatChannel> onlineClientManager, IChatCommunicator chatCommunicator)
        {
            ChatMessageRepository = chatMessageRepository;
            UserFriendsCache = userFriendsCache;
            OnlineClientManager = onlineClientManager;
            ChatCommunicator = chatCommunicator;
        }

        [DisableAuditing]
        public GetUserChatFriendsWithSettingsOutput GetUserChatFriendsWithSettings()
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            // Friends come from the cache and are mapped to DTOs, which the loop below fills with
            // unread counts and online state.
            var friends = ObjectMapper.Map<List<FriendDto>>(UserFriendsCache.GetFriends(userIdentifier));

            using (UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                // One grouped query counts unread messages to the current user per sender (user id
                // and tenant id), so there is no query per friend.
                var unreadCounts = ChatMessageRepository.GetAll()
                    .Where(cm => cm.TargetUserId == userIdentifier.UserId && cm.TargetTenantId == userIdentifier.TenantId &&
                                 cm.ReceiverReadState == ChatMessageReadState.Unread)
                    .GroupBy(cm => new { cm.UserId, cm.TenantId })
                    .Select(g => new { g.Key.UserId, g.Key.TenantId, Count = g.Count() })
                    .ToList();

                foreach (var friend in friends)
                {
                    // A friend with no unread messages matches no group, and Sum over an empty
                    // sequence gives 0.
                    friend.UnreadMessageCount = unreadCounts
                        .Where(c => c.UserId == friend.FriendUserId && c.TenantId == friend.FriendTenantId)
                        .Sum(c => c.Count);
                    // The method is synchronous, so RunSync blocks on each asynchronous online
                    // check. This makes one check per friend, run one after another.
                    friend.IsOnline = AsyncHelper.RunSync(() =>
                        OnlineClientManager.IsOnlineAsync(new UserIdentifier(friend.FriendTenantId, friend.FriendUserId)));
                }
            }

            return new GetUserChatFriendsWithSettingsOutput { Friends = friends };
        }

        [DisableAuditing]
        public async Task<ListResultDto<ChatMessageDto>> GetUserChatMessages(GetUserChatMessagesInput input)
        {
            using (UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                // A MinMessageId of 0 yields null rather than a list; otherwise only messages older
                // than it are listed, and a null MinMessageId means no upper bound.
                if(input.MinMessageId == 0) { return default; }

                // Gets messages in either direction between the current user and the target,
                // newest first, with at most 1000 per call. Passing the lowest Id of one result as
                // the next MinMessageId returns the next older batch.
                var messages = await ChatMessageRepository
                .GetAll()
                        .WhereIf
                        (
                            input.MinMessageId.HasValue,
                            cm => cm.Id < input.MinMessageId.Value
                        )
                        .Where
                        (
                            cm =>
                                 (cm.UserId == AbpSession.UserId.Value && cm.TargetUserId == input.TargetUserId) ||
                                 (cm.TargetUserId == AbpSession.UserId.Value && cm.UserId == input.TargetUserId)
                        )
                        .OrderByDescending(cm => cm.Id)
                        .Take(1000)
                        .ToListAsync();

                return new ListResultDto<ChatMessageDto>(ObjectMapper.Map<List<ChatMessageDto>>(messages));
            }
        }

        public async Task MarkAllUnreadMessagesOfUserAsRead(MarkAllUnreadMessagesOfUserAsReadInput input)
        {
            using (UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                var userId = default(long?);
                var tenantId = input.TenantId;
                var userIdentifier = AbpSession.ToUserIdentifier();
                // Loads the unread messages sent by input.UserId to the current user from any
                // tenant, since the tenant filter is off.
                var messages =
                    await
                        ChatMessageRepository.GetAllListAsync(
                            d => d.UserId == input.UserId &&
                                d.TargetUserId == AbpSession.GetUserId() && d.ReceiverReadState == ChatMessageReadState.Unread);
                // With nothing unread, the method returns before any save or notification.
                if (!messages.Any()) { return; }
                // Message ids are grouped by the message's tenant so that each update below runs
                // under that tenant.
                var data = messages.GroupBy(m => m.TenantId, m => m.Id).ToList();
                foreach (var entry in data)
                {
                    // Chunk splits each tenant's ids into batches of at most 1000; for example,
                    // 2500 ids become batches of 1000, 1000 and 500.
                    foreach (var messageIds in entry.Chunk(1000))
                    {
                        // tenantId is overwritten for each batch, so after the loops it holds the
                        // key of the last group, and the notification below uses that value.
                        tenantId = entry.Key;
                        using (UnitOfWorkManager.Current.SetTenantId(tenantId))
                        {
                            // The update checks Unread again, so a message that was already marked
                            // read is left unchanged.
                            await ChatMessageRepository.UpdateAsync(
                                cm =>
                                    messageIds.Contains(cm.Id) &&
                                    cm.ReceiverReadState == ChatMessageReadState.Unread,
                                cm => new ChatMessage
                                {
                                    ReceiverReadState = ChatMessageReadState.Read
                                });
                        }
                    }
                }

                userId = input.UserId;

                if (CurrentUnitOfWork != null)
                {
                    // Pending changes are saved before the notification, so the read state is
                    // stored by the time the other user is told about it.
                    await CurrentUnitOfWork.SaveChangesAsync();

                }

                if (userId.HasValue)
                {
                    // Notifies the sender, identified by tenantId and input.UserId, that the
                    // current user read the messages, stamped with the current clock time.
                    await ChatCommunicator.SendReadStateChangeToUser(
                        new UserIdentifier(tenantId, userId.Value),
                        userIdentifier,
                        Clock.Now);
                }
            }
        }
    }
}
