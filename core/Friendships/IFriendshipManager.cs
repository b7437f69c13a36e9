/*
 * Domain operations on one user's friendship row for a given friend. The lookup yields null when
 * no row exists, while the state changes act on an existing row.
 */
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Friendships
{
    public interface IFriendshipManager
    {
        Task<Friendship> GetFriendshipOrNullAsync(UserIdentifier user, UserIdentifier probableFriend);

        Task CreateFriendshipAsync(Friendship friendship);

        Task BanFriendAsync(UserIdentifier user, UserIdentifier friend);

        Task UnblockFriendAsync(UserIdentifier user, UserIdentifier friend);

        Task AcceptFriendshipRequestAsync(UserIdentifier user, UserIdentifier friend);
    }
}
