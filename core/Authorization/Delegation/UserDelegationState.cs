/*
 * Delegation states; only Active is defined, with value 1, so a default of zero names no member.
 */
namespace Peltafen.Compliance.Authorization.Delegation
{
    public enum UserDelegationState
    {
        Active = 1
    }
}
