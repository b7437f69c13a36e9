using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Friendships
{
    public interface IFriendshipManager
    {
        Task<Friendship> GetFriendshipOrNullAsync(UserIdentifier user, UserIdentifier probableFriend);
    }
}
