/*
 * Empty implementation of IUserDelegationConfiguration, created anew on every resolve.
 */
using Abp.Dependency;

namespace Peltafen.Compliance.Authorization.Delegation
{
    public class UserDelegationConfiguration : IUserDelegationConfiguration, ITransientDependency
    {
    }
}
