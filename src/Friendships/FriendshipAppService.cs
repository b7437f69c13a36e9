/*
 * Lets the signed-in user add, block, unblock and accept other users as chat friends, possibly
 * across tenants. Every public method builds a UserIdentifier pair from the session and the input,
 * with the current user first, and passes it to the friendship manager. Only a new request is
 * assembled here. It writes two Friendship rows, one owned by each side, so each user's list
 * carries the other user's user name, tenancy name and picture. Lookups of the other user switch
 * the unit of work to that user's tenant and restore it when the using block ends.
 */
#region using statements

using System;
using System.Threading.Tasks;
using Abp;
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.RealTime;
using Abp.Runtime.Session;
using Abp.UI;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Friendships.Cache;
using Peltafen.Compliance.Friendships.Dto;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy;

#endregion

namespace Peltafen.Compliance.Friendships
{
    /// <summary>
    /// Every method requires a signed-in user, because each one builds the caller's identifier from
    /// the session.
    /// </summary>
    [AbpAuthorize]
    public class FriendshipAppService : ComplianceAppServiceBase, IFriendshipAppService
    {
        private readonly IFriendshipManager _friendshipManager;
        private readonly IOnlineClientManager<ChatChannel> _onlineClientManager;
        private readonly IChatCommunicator _chatCommunicator;
        private readonly ITenantCache _tenantCache;
        private readonly IChatFeatureChecker _chatFeatureChecker;

        public FriendshipAppService(
            IFriendshipManager friendshipManager,
            IOnlineClientManager<ChatChannel> onlineClientManager,
            IChatCommunicator chatCommunicator,
            ITenantCache tenantCache,
            IChatFeatureChecker chatFeatureChecker)
        {
            _friendshipManager = friendshipManager;
            _onlineClientManager = onlineClientManager;
            _chatCommunicator = chatCommunicator;
            _tenantCache = tenantCache;
            _chatFeatureChecker = chatFeatureChecker;
        }
        
        public async Task<FriendDto> CreateFriendshipRequest(CreateFriendshipRequestInput input)
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            var friendUserIdentifier = new UserIdentifier(input.TenantId, input.UserId);

            // This check is called before any friendship row is read or written, so a request it
            // rejects leaves nothing behind.
            _chatFeatureChecker.CheckChatFeatures(userIdentifier.TenantId, friendUserIdentifier.TenantId);

            // Only the requester's own side is looked up, and when it is missing both sides are
            // created. An existing Pending row is neither changed nor rejected; it is simply
            // returned at the end.
            var myFriendship = await _friendshipManager.GetFriendshipOrNullAsync(userIdentifier, friendUserIdentifier);
            if (myFriendship == null)
            {
                var currentUser = await GetCurrentUserAsync();

                User friendUser;
                // The friend may belong to another tenant, or to the host when TenantId is null,
                // so that user is loaded with the friend's tenant in scope. Disposing the scope
                // restores the session's tenant before the requester's own data is used again.
                using (CurrentUnitOfWork.SetTenantId(input.TenantId))
                {
                    friendUser = await UserManager.GetUserByIdAsync(input.UserId);
                }

                // Host users have no tenant, so their tenancy name stays null; a tenant id missing
                // from the cache also yields null through the ?. operator.
                var friendTenancyName = input.TenantId.HasValue
                    ? _tenantCache.GetOrNull(input.TenantId.Value)?.TenancyName
                    : null;

                // The requester's copy is Accepted at once and stores the friend's name and
                // picture. The friend's copy below stores the requester's details and starts
                // Pending until the friend accepts it.
                myFriendship = new Friendship(userIdentifier, friendUserIdentifier, friendTenancyName, friendUser.UserName, friendUser.ProfilePictureId, FriendshipState.Accepted);
                await _friendshipManager.CreateFriendshipAsync(myFriendship);

                var myTenancyName = userIdentifier.TenantId.HasValue
                    ? _tenantCache.GetOrNull(userIdentifier.TenantId.Value)?.TenancyName
                    : null;

                var friendFriendship = new Friendship(friendUserIdentifier, userIdentifier, myTenancyName, currentUser.UserName, currentUser.ProfilePictureId, FriendshipState.Pending);
                await _friendshipManager.CreateFriendshipAsync(friendFriendship);
            }
            else if (myFriendship.State == FriendshipState.Blocked)
            {
                throw new UserFriendlyException(L("CanNotJoinChat"));
            }
            else if (myFriendship.State == FriendshipState.Accepted)
            {
                throw new UserFriendlyException(L("Warn.CanNotAddWithAddFriend"));
            }

            // This maps whichever row ended up in myFriendship: the newly created Accepted one, or
            // an existing row whose state is neither Blocked nor Accepted.
            return ObjectMapper.Map<FriendDto>(myFriendship);
        }
        
        public async Task<FriendDto> CreateFriendshipRequestByUserName(CreateFriendshipRequestByUserNameInput input)
        {
            // The tenancy name and user name are resolved to ids, and the id-based path is reused,
            // so all of its checks and errors apply here too.
            var friendUserIdentifier = await GetUserIdentifier(input.TenancyName, input.UserName);
            return await CreateFriendshipRequest(
                new CreateFriendshipRequestInput(friendUserIdentifier.UserId, friendUserIdentifier.TenantId));
        }

        public async Task BlockUser(BlockUserInput input)
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            var friendUserIdentifier = new UserIdentifier(input.TenantId, input.UserId);

            await _friendshipManager.BanFriendAsync(userIdentifier, friendUserIdentifier);
        }

        public async Task UnblockUser(UnblockUserInput input)
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            var friendUserIdentifier = new UserIdentifier(input.TenantId, input.UserId);

            await _friendshipManager.UnblockFriendAsync(userIdentifier, friendUserIdentifier);
        }

        public async Task AcceptFriendshipRequest(AcceptFriendshipRequestInput input)
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            var friendUserIdentifier = new UserIdentifier(input.TenantId, input.UserId);

            await _friendshipManager.AcceptFriendshipRequestAsync(userIdentifier, friendUserIdentifier);
        }

        /// <summary>
        /// A null or empty tenancy name means the host. A named tenant that does not exist, or a
        /// user not found by name or email within the chosen tenant, raises a localized user-facing
        /// error. For example, tenancyName "" with userName "admin" searches only host users.
        /// </summary>
        private async Task<UserIdentifier> GetUserIdentifier(string tenancyName, string userName)
        {
            int? tenantId = null;
            if (!string.IsNullOrEmpty(tenancyName))
            {
                var tenant = await TenantManager.FindByTenancyNameAsync(tenancyName);
                if (tenant == null)
                {
                    throw new UserFriendlyException(L("ThereIsNoTenantDefinedWithName{0}", tenancyName));
                }

                tenantId = tenant.Id;
            }

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var user = await UserManager.FindByNameOrEmailAsync(userName);
                if (user == null)
                {
                    throw new UserFriendlyException(L("ThereIsNoUserRegisteredWithNameOrEmail{0}", userName));
                }

                return user.ToUserIdentifier();
            }
        }
    }
}
