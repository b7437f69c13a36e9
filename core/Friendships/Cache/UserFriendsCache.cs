/*
 * Keeps each user's friendship rows in one named cache, keyed by the user's identifier string.
 * GetFriends fills an entry from the database through LoadFriends on a miss. AddOrUpdateFriend
 * replaces one friend in the cached list and stores the new list, so the database must already
 * hold that change. One instance serves the whole process.
 */
using System.Collections.Generic;
using System.Linq;
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Caching;

namespace Peltafen.Compliance.Friendships.Cache
{
    public class UserFriendsCache : IUserFriendsCache, ISingletonDependency
    {
        public const string CacheName = "AppUserFriendsCache";

        private readonly ICacheManager _cacheManager;
        private readonly IRepository<Friendship, long> _friendshipRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        /// <summary>
        /// Serializes AddOrUpdateFriend so that two writers for the same user cannot both read the
        /// old list and overwrite each other's change. Reads take no lock.
        /// </summary>
        private readonly object _syncObj = new object();

        public UserFriendsCache(ICacheManager cacheManager, IRepository<Friendship, long> friendshipRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _cacheManager = cacheManager;
            _friendshipRepository = friendshipRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// Fetched from the cache manager on each use rather than held in a field.
        /// </summary>
        private ITypedCache<string, List<Friendship>> Cache => _cacheManager.GetCache(CacheName).AsTyped<string, List<Friendship>>();

        public virtual List<Friendship> GetFriends(UserIdentifier user)
        {
            return Cache.Get(user.ToUserIdentifierString(), _ => LoadFriends(user));
        }

        public virtual void AddOrUpdateFriend(Friendship friendship)
        {
            var user = new UserIdentifier(friendship.TenantId, friendship.UserId);
            lock (_syncObj)
            {
                // Any existing row for the same friend (both user id and tenant id match) is
                // dropped before the new one is appended, so each friend appears once. The list is
                // rebuilt rather than changed in place.
                var friends = GetFriends(user)
                    .Where(f => f.FriendUserId != friendship.FriendUserId || f.FriendTenantId != friendship.FriendTenantId)
                    .Append(friendship)
                    .ToList();
                Cache.Set(user.ToUserIdentifierString(), friends);
            }
        }

        private List<Friendship> LoadFriends(UserIdentifier user)
        {
            using (var uow = _unitOfWorkManager.Begin())
            {
                List<Friendship> friends;
                // Switches the unit of work to the user's tenant so the user's rows are visible,
                // and also matches the tenant in the query.
                using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
                {
                    friends = _friendshipRepository.GetAllList(f => f.UserId == user.UserId && f.TenantId == user.TenantId);
                }

                // Completes the unit of work this method began before the rows are returned.
                uow.Complete();
                return friends;
            }
        }
    }
}
