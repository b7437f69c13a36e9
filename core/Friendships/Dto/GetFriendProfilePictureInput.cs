/*
 * Names a friend by user id and tenant id. FriendUserIdentifier builds a new UserIdentifier from
 * them each time it is read.
 */
using Abp;

namespace Peltafen.Compliance.Friendships.Dto
{
    public class GetFriendProfilePictureInput
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }

        public UserIdentifier FriendUserIdentifier => new UserIdentifier(TenantId, UserId);
    }
}
