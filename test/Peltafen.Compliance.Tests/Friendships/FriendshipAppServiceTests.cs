/*
 * Tests the friendship service: requests by id or by user name, accepting, blocking and
 * unblocking, and the cases where a request is refused. States reads a user's friendship row both
 * from the database and through the chat service's friend list, so each assertion checks that the
 * stored state and the cached state agree. The tests switch AbpSession.UserId to act as the other
 * user, because accept and block only change the row of whoever is calling.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Session;
using Abp.UI;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.Friendships.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Friendships
{
    public class FriendshipAppServiceTests : ComplianceTestBase
    {
        private readonly IFriendshipAppService _friendshipAppService;

        public FriendshipAppServiceTests()
        {
            _friendshipAppService = Resolve<IFriendshipAppService>();
        }

        /// <summary>
        /// Returns the stored state followed by the cached state of the row in which userId holds
        /// friendId; the session user is set to userId while reading, because the chat friend list
        /// belongs to the current user, and is restored afterwards.
        /// </summary>
        private FriendshipState[] States(long userId, long friendId)
        {
            // Single throws if the row does not exist, so this also checks that the row was
            // created.
            var row = UsingDbContext(context => context.Friendships.Single(f => f.UserId == userId && f.FriendUserId == friendId).State);
            var session = (AbpSession.UserId, AbpSession.TenantId);
            AbpSession.UserId = userId;
            var cached = Resolve<IChatAppService>().GetUserChatFriendsWithSettings().Friends.Single(f => f.FriendUserId == friendId).State;
            AbpSession.UserId = session.UserId;
            return new[] { row, cached };
        }

        [Fact]
        public async Task A_request_by_user_name_makes_an_accepted_row_for_the_asker_and_a_pending_one_for_the_friend()
        {
            var adminId = AbpSession.GetUserId();
            var mariaId = CreateUser("maria");

            // The friend is named by tenancy name and user name rather than by id.
            var friend = await _friendshipAppService.CreateFriendshipRequestByUserName(new CreateFriendshipRequestByUserNameInput { TenancyName = "Default", UserName = "maria" });

            Assert.Equal((mariaId, "maria", "Default"), (friend.FriendUserId, friend.FriendUserName, friend.FriendTenancyName));
            // The asker's own row starts as Accepted.
            Assert.Equal(new[] { FriendshipState.Accepted, FriendshipState.Accepted }, States(adminId, mariaId));
            // The friend's row starts as Pending until the friend accepts.
            Assert.Equal(new[] { FriendshipState.Pending, FriendshipState.Pending }, States(mariaId, adminId));
        }

        [Fact]
        public async Task Accept_block_and_unblock_change_the_users_own_row_and_cache()
        {
            var adminId = AbpSession.GetUserId();
            var mariaId = CreateUser("maria");
            // The admin asks first; the session then switches to maria so that the following calls
            // act on her pending row.
            await _friendshipAppService.CreateFriendshipRequest(new CreateFriendshipRequestInput(mariaId, AbpSession.TenantId));
            AbpSession.UserId = mariaId;

            // Accepting turns maria's Pending row into Accepted.
            await _friendshipAppService.AcceptFriendshipRequest(new AcceptFriendshipRequestInput { UserId = adminId, TenantId = AbpSession.TenantId });
            var accepted = States(mariaId, adminId);
            // Blocking changes only maria's row; the admin's row is checked below to still be
            // Accepted.
            await _friendshipAppService.BlockUser(new BlockUserInput { UserId = adminId, TenantId = AbpSession.TenantId });
            var blocked = States(mariaId, adminId);
            await _friendshipAppService.UnblockUser(new UnblockUserInput { UserId = adminId, TenantId = AbpSession.TenantId });

            Assert.Equal(new[] { FriendshipState.Accepted, FriendshipState.Accepted }, accepted);
            Assert.Equal(new[] { FriendshipState.Blocked, FriendshipState.Blocked }, blocked);
            Assert.Equal(new[] { FriendshipState.Accepted, FriendshipState.Accepted }, States(mariaId, adminId));
            Assert.Equal(new[] { FriendshipState.Accepted, FriendshipState.Accepted }, States(adminId, mariaId));
        }

        [Fact]
        public async Task A_request_is_refused_to_a_friend_already_accepted_or_blocked_and_to_another_tenant_without_the_feature()
        {
            var adminId = AbpSession.GetUserId();
            var mariaId = CreateUser("maria");
            // The host admin is the only user with no tenant.
            var hostAdminId = UsingDbContext(context => context.Users.Single(u => u.TenantId == null).Id);
            await _friendshipAppService.CreateFriendshipRequest(new CreateFriendshipRequestInput(mariaId, AbpSession.TenantId));

            // A second request is refused because the admin's row for maria is already Accepted.
            var again = await Assert.ThrowsAsync<UserFriendlyException>(() => _friendshipAppService.CreateFriendshipRequest(new CreateFriendshipRequestInput(mariaId, AbpSession.TenantId)));
            // The host user belongs to another tenant, and the request is refused because chat
            // across tenants is not enabled for this tenant.
            var otherTenant = await Assert.ThrowsAsync<UserFriendlyException>(() => _friendshipAppService.CreateFriendshipRequest(new CreateFriendshipRequestInput(hostAdminId, null)));
            AbpSession.UserId = mariaId;
            await _friendshipAppService.BlockUser(new BlockUserInput { UserId = adminId, TenantId = AbpSession.TenantId });
            // maria has blocked the admin, so her request to him is refused.
            var blocked = await Assert.ThrowsAsync<UserFriendlyException>(() => _friendshipAppService.CreateFriendshipRequest(new CreateFriendshipRequestInput(adminId, AbpSession.TenantId)));

            Assert.Equal("This user is already your friend.", again.Message);
            Assert.Equal("Chat with users of other tenants is not enabled for the tenant.", otherTenant.Message);
            Assert.Equal("You cannot chat with this user.", blocked.Message);
            // Only the two rows made by the first request exist, so none of the refused requests
            // added anything.
            Assert.Equal(2, UsingDbContext(context => context.Friendships.Count()));
        }
    }
}
