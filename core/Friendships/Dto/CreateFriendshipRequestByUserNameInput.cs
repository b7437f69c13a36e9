/*
 * Identifies the user to befriend by tenancy name and user name rather than by ids.
 */
namespace Peltafen.Compliance.Friendships.Dto
{
    public class CreateFriendshipRequestByUserNameInput
    {
        public string TenancyName { get; set; }

        public string UserName { get; set; }
    }
}
