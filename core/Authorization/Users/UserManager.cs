/*
 * Extends ABP's user manager with synchronous, query and role helpers for users, roles and
 * organization unit leadership. Lookups by role go through the base GetUsersInRoleAsync and are
 * turned into lists, while GetUsers hands back the live query. FindRoleByDisplayNameAsync needs
 * RoleRepository to be set first, because it is a settable property and not a constructor
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Threading;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Peltafen.Compliance.Authorization.Roles;

namespace Peltafen.Compliance.Authorization.Users
{
    public class UserManager : AbpUserManager<Role, User>
    {
        public UserManager(
            IUserStore<User> store,
            IOptions<IdentityOptions> optionsAccessor,
            IPasswordHasher<User> passwordHasher,
            IEnumerable<IUserValidator<User>> userValidators,
            IEnumerable<IPasswordValidator<User>> passwordValidators,
            ILookupNormalizer keyNormalizer,
            IdentityErrorDescriber errors,
            IServiceProvider services,
            ILogger<UserManager<User>> logger)
            : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
        }

        public IRepository<Role> RoleRepository { get; set; }

        public virtual User FindById(string userId)
        {
            // Blocks the calling thread until FindByIdAsync completes, so code that cannot await
            // can use it.
            return AsyncHelper.RunSync(() => FindByIdAsync(userId));
        }

        public virtual Task<Role> FindRoleByDisplayNameAsync(string displayName)
        {
            // Resolves to null when no role has exactly that display name.
            return RoleRepository.FirstOrDefaultAsync(r => r.DisplayName == displayName);
        }

        public virtual IQueryable<User> GetUsers()
        {
            // Returns the query itself, so any filters a caller adds run in the database when it
            // is enumerated.
            return Users;
        }

        /// <summary>
        /// The admin user of the current tenant (or of the host).
        /// </summary>
        public virtual Task<User> GetAdminAsync()
        {
            // Resolves to null when no user with that exact user name exists in the current scope.
            return FindByNameAsync(User.AdminUserName);
        }

        /// <summary>
        /// Whether the user is a leader of the organization unit.
        /// </summary>
        public virtual Task<bool> IsLeaderOfAsync(long userId, long organizationUnitId)
        {
            // True only if a membership row for that user and unit exists with IsLeader set; plain
            // membership gives false.
            return UserOrganizationUnitRepository.GetAll().AnyAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == organizationUnitId && uou.IsLeader);
        }

        public virtual async Task<List<User>> GetTenantAdminsAsync()
        {
            return (await GetUsersInRoleAsync(StaticRoleNames.Tenants.Admin)).ToList();
        }

        /// <summary>
        /// The users of the current tenant who hold the role of that name.
        /// </summary>
        public virtual async Task<List<User>> GetUsersInOrganizationUnitByRoleStringAsync(string roleName)
        {
            // Sorts by ascending Id, so repeated calls list the role's users in the same order.
            return (await GetUsersInRoleAsync(roleName)).OrderBy(u => u.Id).ToList();
        }
    }
}
