/*
 * Identifies the user to send a friend request to. The empty constructor allows the object to be
 * built from request data; the other constructor sets both ids.
 */
namespace Peltafen.Compliance.Friendships.Dto
{
    public class CreateFriendshipRequestInput
    {
        public CreateFriendshipRequestInput()
        {
        }

        public CreateFriendshipRequestInput(long userId, int? tenantId)
        {
            UserId = userId;
            TenantId = tenantId;
        }

        public long UserId { get; set; }

        public int? TenantId { get; set; }
    }
}
