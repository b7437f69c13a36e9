/*
 * Declares empty IUserEmailer and IUserPolicy implementations, registered as transient services
 * through ITransientDependency.
 */
using Abp.Dependency;

namespace Peltafen.Compliance.Authorization.Users
{
    public class UserEmailer : IUserEmailer, ITransientDependency
    {
    }

    public class UserPolicy : IUserPolicy, ITransientDependency
    {
    }
}
