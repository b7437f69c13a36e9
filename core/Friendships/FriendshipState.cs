/*
 * The state of one friendship row. The values are explicit, so the stored numbers keep their
 * meaning.
 */
namespace Peltafen.Compliance.Friendships
{
    public enum FriendshipState
    {
        Accepted = 1,
        Blocked = 2,
        Pending = 3
    }
}
