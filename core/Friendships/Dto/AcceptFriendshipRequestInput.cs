/*
 * Identifies the friend whose request is to be accepted, by user id and optional tenant id.
 */
namespace Peltafen.Compliance.Friendships.Dto
{
    public class AcceptFriendshipRequestInput
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }
    }
}
