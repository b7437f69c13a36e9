using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Friendships
{
    public class FriendshipManager : IFriendshipManager, ITransientDependency
    {
        private readonly IRepository<Friendship, long> _friendshipRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public FriendshipManager(IRepository<Friendship, long> friendshipRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _friendshipRepository = friendshipRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        [UnitOfWork]
        public virtual async Task<Friendship> GetFriendshipOrNullAsync(UserIdentifier user, UserIdentifier probableFriend)
        {
            using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
            {
                return await _friendshipRepository.FirstOrDefaultAsync(f =>
                    f.UserId == user.UserId && f.TenantId == user.TenantId &&
                    f.FriendUserId == probableFriend.UserId && f.FriendTenantId == probableFriend.TenantId);
            }
        }
    }
}
