/*
 * Adds authenticator-key storage to ABP's user store by keeping the key in the user's
 * GoogleAuthenticatorKey field. Both methods touch only the given User object and complete
 * synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Microsoft.AspNetCore.Identity;
using Peltafen.Compliance.Authorization.Roles;

namespace Peltafen.Compliance.Authorization.Users
{
    public class UserStore : AbpUserStore<Role, User>, IUserAuthenticatorKeyStore<User>
    {
        public UserStore(
            IUnitOfWorkManager unitOfWorkManager,
            IRepository<User, long> userRepository,
            IRepository<Role> roleRepository,
            IRepository<UserRole, long> userRoleRepository)
            : base(unitOfWorkManager, userRepository, roleRepository, userRoleRepository)
        {
        }

        public Task SetAuthenticatorKeyAsync(User user, string key, CancellationToken cancellationToken)
        {
            // Only sets the property; the key reaches the database when the caller saves the
            // changed user.
            user.GoogleAuthenticatorKey = key;
            return Task.CompletedTask;
        }

        public Task<string> GetAuthenticatorKeyAsync(User user, CancellationToken cancellationToken)
        {
            // Returns null for a user whose key has never been set.
            return Task.FromResult(user.GoogleAuthenticatorKey);
        }
    }
}
