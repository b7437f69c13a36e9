/*
 * Reads and changes friendship rows, always with the unit of work switched to the owning user's
 * tenant, and mirrors each saved row into the friends cache. Blocking, unblocking and accepting
 * share ChangeStateAsync, which finds the user's row for the friend, sets the state, saves, and
 * then updates the cache. Only the row owned by the given user is touched, so the friend's own
 * row, if any, keeps its state.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Friendships.Cache;

namespace Peltafen.Compliance.Friendships
{
    /// <summary>
    /// Each user holds a row for each friend, kept in the user's tenant; a change to a row also goes to the
    /// owner's friends cache.
    /// </summary>
    public class FriendshipManager : IFriendshipManager, ITransientDependency
    {
        private readonly IRepository<Friendship, long> _friendshipRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IUserFriendsCache _userFriendsCache;

        public FriendshipManager(IRepository<Friendship, long> friendshipRepository, IUnitOfWorkManager unitOfWorkManager, IUserFriendsCache userFriendsCache)
        {
            _friendshipRepository = friendshipRepository;
            _unitOfWorkManager = unitOfWorkManager;
            _userFriendsCache = userFriendsCache;
        }

        [UnitOfWork]
        public virtual async Task<Friendship> GetFriendshipOrNullAsync(UserIdentifier user, UserIdentifier probableFriend)
        {
            // Switches to the user's tenant so the row can be found. The query still matches all
            // four ids, so at most the one row the user holds for that friend is returned.
            using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
            {
                return await _friendshipRepository.FirstOrDefaultAsync(f =>
                    f.UserId == user.UserId && f.TenantId == user.TenantId &&
                    f.FriendUserId == probableFriend.UserId && f.FriendTenantId == probableFriend.TenantId);
            }
        }

        [UnitOfWork]
        public virtual async Task CreateFriendshipAsync(Friendship friendship)
        {
            using (_unitOfWorkManager.Current.SetTenantId(friendship.TenantId))
            {
                await _friendshipRepository.InsertAsync(friendship);
                // Saved before the cache is updated, so the cache never receives a row whose
                // insert failed.
                await _unitOfWorkManager.Current.SaveChangesAsync();
            }

            _userFriendsCache.AddOrUpdateFriend(friendship);
        }

        [UnitOfWork]
        public virtual Task BanFriendAsync(UserIdentifier user, UserIdentifier friend)
        {
            return ChangeStateAsync(user, friend, FriendshipState.Blocked);
        }

        [UnitOfWork]
        public virtual Task UnblockFriendAsync(UserIdentifier user, UserIdentifier friend)
        {
            // Unblocking and accepting both set Accepted. A request that was Pending, then
            // Blocked, then unblocked ends Accepted.
            return ChangeStateAsync(user, friend, FriendshipState.Accepted);
        }

        [UnitOfWork]
        public virtual Task AcceptFriendshipRequestAsync(UserIdentifier user, UserIdentifier friend)
        {
            return ChangeStateAsync(user, friend, FriendshipState.Accepted);
        }

        private async Task ChangeStateAsync(UserIdentifier user, UserIdentifier friend, FriendshipState state)
        {
            // A missing row throws EntityNotFoundException naming the friend, before any state
            // change or cache write.
            var friendship = await GetFriendshipOrNullAsync(user, friend)
                ?? throw new EntityNotFoundException(typeof(Friendship), friend.ToUserIdentifierString());

            friendship.State = state;
            // Updated and saved in the user's tenant before the cache sees the new state.
            using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
            {
                await _friendshipRepository.UpdateAsync(friendship);
                await _unitOfWorkManager.Current.SaveChangesAsync();
            }

            _userFriendsCache.AddOrUpdateFriend(friendship);
        }
    }
}
