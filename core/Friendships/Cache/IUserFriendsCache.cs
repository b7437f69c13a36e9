using System.Collections.Generic;
using Abp;

namespace Peltafen.Compliance.Friendships.Cache
{
    /// <summary>
    /// A user's friendship rows, loaded at the first read and kept in step by the friendship manager.
    /// </summary>
    public interface IUserFriendsCache
    {
        List<Friendship> GetFriends(UserIdentifier user);

        void AddOrUpdateFriend(Friendship friendship);
    }
}
