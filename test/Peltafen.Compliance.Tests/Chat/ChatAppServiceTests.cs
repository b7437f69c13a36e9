/*
 * Tests chat between the session's admin and a second user of the same tenant, for whom a
 * friendship request is created in the constructor. Messages are sent through the chat message
 * manager with an explicit sender, and the session's user id is switched so the receiver's view
 * can be read. Results are checked in the service's lists, in the database, and in what the
 * recording communicator captured.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Runtime.Session;
using Abp.UI;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.Friendships.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Chat
{
    public class ChatAppServiceTests : ComplianceTestBase
    {
        private readonly IChatAppService _chatAppService;
        private readonly UserIdentifier _admin;
        private readonly UserIdentifier _maria;

        public ChatAppServiceTests()
        {
            _chatAppService = Resolve<IChatAppService>();
            _admin = AbpSession.ToUserIdentifier();
            _maria = new UserIdentifier(AbpSession.TenantId, CreateUser("maria"));
            // Constructors cannot await, so the request is waited on synchronously; every test
            // relies on the friendship it creates.
            Resolve<IFriendshipAppService>().CreateFriendshipRequest(new CreateFriendshipRequestInput(_maria.UserId, _maria.TenantId)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Calling the manager directly with an explicit sender lets messages go either way without
        /// changing the session.
        /// </summary>
        private Task SendAsync(UserIdentifier sender, UserIdentifier receiver, string message)
        {
            return Resolve<IChatMessageManager>().SendMessageAsync(sender, receiver, message);
        }

        [Fact]
        public async Task Messages_from_a_friend_are_counted_unread_and_listed_newest_first()
        {
            await SendAsync(_admin, _maria, "uno");
            await SendAsync(_admin, _maria, "dos");
            await SendAsync(_maria, _admin, "tres");
            // From here on the session acts as the second user, who received the first two
            // messages.
            AbpSession.UserId = _maria.UserId;

            var friend = Assert.Single(_chatAppService.GetUserChatFriendsWithSettings().Friends);
            var messages = await _chatAppService.GetUserChatMessages(new GetUserChatMessagesInput { TargetUserId = _admin.UserId });
            // Items[1] is "dos"; with its id as MinMessageId only the older "uno" comes back, so
            // the filter keeps messages with a smaller id.
            var older = await _chatAppService.GetUserChatMessages(new GetUserChatMessagesInput { TargetUserId = _admin.UserId, MinMessageId = messages.Items[1].Id });

            // Two messages are unread, the two sent to this user; the one this user sent is not
            // counted.
            Assert.Equal((_admin.UserId, 2), (friend.FriendUserId, friend.UnreadMessageCount));
            Assert.Equal(new[] { "tres", "dos", "uno" }, messages.Items.Select(m => m.Message));
            Assert.Equal(new[] { "uno" }, older.Items.Select(m => m.Message));
            // A MinMessageId of 0 returns null rather than an empty list.
            Assert.Null(await _chatAppService.GetUserChatMessages(new GetUserChatMessagesInput { TargetUserId = _admin.UserId, MinMessageId = 0 }));
            // Each send is recorded for the receiver and then for the sender: two sends to the
            // second user give second, admin twice, and the reply gives admin, second.
            Assert.Equal(new[] { _maria, _admin, _maria, _admin, _admin, _maria }, Resolve<RecordingChatCommunicator>().Messages.Select(m => m.User));
        }

        [Fact]
        public async Task Marking_a_friends_messages_read_changes_only_those_and_tells_the_friend_who_read_them()
        {
            await SendAsync(_admin, _maria, "uno");
            await SendAsync(_maria, _admin, "dos");
            AbpSession.UserId = _maria.UserId;

            // Only messages from the admin to the session user are marked as read.
            await _chatAppService.MarkAllUnreadMessagesOfUserAsRead(new MarkAllUnreadMessagesOfUserAsReadInput { UserId = _admin.UserId, TenantId = _admin.TenantId });

            // "uno" was sent to the reader and is now Read, while "dos" went the other way and
            // stays Unread.
            Assert.Equal(new[] { ("uno", ChatMessageReadState.Read), ("dos", ChatMessageReadState.Unread) },
                UsingDbContext(context => context.ChatMessages.OrderBy(m => m.Id).Select(m => new { m.Message, m.ReceiverReadState }).ToList()).Select(m => (m.Message, m.ReceiverReadState)));
            Assert.Equal(0, Assert.Single(_chatAppService.GetUserChatFriendsWithSettings().Friends).UnreadMessageCount);
            // Exactly one read-state change is recorded, and it pairs the admin with the user who
            // read the messages.
            Assert.Equal((_admin, _maria), Assert.Single(Resolve<RecordingChatCommunicator>().ReadStateChanges));
        }

        [Fact]
        public async Task A_message_to_a_user_who_is_not_a_friend_or_between_blocked_friends_is_refused()
        {
            var juan = new UserIdentifier(AbpSession.TenantId, CreateUser("juan"));

            var notFriend = await Assert.ThrowsAsync<UserFriendlyException>(() => SendAsync(_admin, juan, "hola"));
            // A ban by the second user blocks the chat in both directions, as the two refusals
            // show, and no message is stored in any case.
            await Resolve<IFriendshipManager>().BanFriendAsync(_maria, _admin);
            var blockedByReceiver = await Assert.ThrowsAsync<UserFriendlyException>(() => SendAsync(_admin, _maria, "hola"));
            var blockedBySender = await Assert.ThrowsAsync<UserFriendlyException>(() => SendAsync(_maria, _admin, "hola"));

            Assert.Equal("This user is not your friend.", notFriend.Message);
            Assert.Equal(new[] { "This chat is blocked.", "This chat is blocked." }, new[] { blockedByReceiver.Message, blockedBySender.Message });
            Assert.Equal(0, UsingDbContext(context => context.ChatMessages.Count()));
        }
    }
}
