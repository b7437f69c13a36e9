/*
 * Empty contract for user delegation settings; its implementation is a transient dependency.
 */
namespace Peltafen.Compliance.Authorization.Delegation
{
    public interface IUserDelegationConfiguration
    {
    }
}
