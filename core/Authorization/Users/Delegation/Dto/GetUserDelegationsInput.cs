using Peltafen.Compliance.Authorization.Delegation;

namespace Peltafen.Compliance.Authorization.Users.Delegation.Dto
{
    public class GetUserDelegationsInput
    {
        public UserDelegationState? State { get; set; }
    }
}
