// Stand-in for Abp.ZeroCore's user manager: ASP.NET Core Identity's UserManager with the lookups the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization.Roles;
using Abp.Configuration;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.Zero.Configuration;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Abp.Authorization.Users
{
    /// <summary>
    /// Extends Identity's UserManager with ABP lookups; unlike Abp.ZeroCore, whose constructor
    /// takes the unit of work manager, the setting manager and the user-organization-unit
    /// repository, this stub gets them through settable properties, which stay null until they are
    /// set.
    /// </summary>
    public class AbpUserManager<TRole, TUser> : UserManager<TUser>, IDomainService
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        public AbpUserManager(
            IUserStore<TUser> store,
            IOptions<IdentityOptions> optionsAccessor,
            IPasswordHasher<TUser> passwordHasher,
            IEnumerable<IUserValidator<TUser>> userValidators,
            IEnumerable<IPasswordValidator<TUser>> passwordValidators,
            ILookupNormalizer keyNormalizer,
            IdentityErrorDescriber errors,
            IServiceProvider services,
            ILogger<UserManager<TUser>> logger)
            : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
        }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public ISettingManager SettingManager { get; set; }

        public virtual async Task<TUser> FindByNameOrEmailAsync(string userNameOrEmailAddress)
        {
            return await FindByNameAsync(userNameOrEmailAddress) ?? await FindByEmailAsync(userNameOrEmailAddress);
        }

        public virtual async Task<TUser> GetUserByIdAsync(long userId)
        {
            return await FindByIdAsync(userId.ToString()) ?? throw new AbpException("There is no user with id: " + userId);
        }

        public virtual async Task<bool> IsInRoleAsync(long userId, string roleName)
        {
            return await IsInRoleAsync(await GetUserByIdAsync(userId), roleName);
        }

        public virtual async Task<TUser> GetUserAsync(UserIdentifier userIdentifier)
        {
            using (UnitOfWorkManager.Current.SetTenantId(userIdentifier.TenantId))
            {
                return await GetUserByIdAsync(userIdentifier.UserId);
            }
        }

        public virtual async Task<TUser> GetUserOrNullAsync(UserIdentifier userIdentifier)
        {
            // Abp.ZeroCore wraps this lookup in a unit of work of its own, but this stub uses the
            // current one, so a unit of work must already be active here and in GetUserAsync.
            using (UnitOfWorkManager.Current.SetTenantId(userIdentifier.TenantId))
            {
                return await FindByIdAsync(userIdentifier.UserId.ToString());
            }
        }

        public virtual async Task<IdentityResult> ChangePasswordAsync(TUser user, string newPassword)
        {
            var result = await UpdatePasswordHash(user, newPassword, validatePassword: true);
            return result.Succeeded ? await UpdateUserAsync(user) : result;
        }

        public virtual async Task<IdentityResult> SetRoles(TUser user, string[] roleNames)
        {
            var currentRoleNames = await GetRolesAsync(user);
            var result = await RemoveFromRolesAsync(user, currentRoleNames.Except(roleNames));
            return result.Succeeded ? await AddToRolesAsync(user, roleNames.Except(currentRoleNames)) : result;
        }

        /// <summary>
        /// Reads the password complexity settings of the tenant (or of the application for the host) into the Identity options.
        /// </summary>
        public virtual async Task InitializeOptionsAsync(int? tenantId)
        {
            // Abp.ZeroCore first copies the options and also sets the lockout options from
            // settings, but this stub sets only the password rules, and it writes them onto the
            // options object it was built with.
            Options.Password.RequireDigit = await GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireDigit, tenantId);
            Options.Password.RequireLowercase = await GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireLowercase, tenantId);
            Options.Password.RequireNonAlphanumeric = await GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireNonAlphanumeric, tenantId);
            Options.Password.RequireUppercase = await GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireUppercase, tenantId);
            Options.Password.RequiredLength = await GetSettingValueAsync<int>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequiredLength, tenantId);
        }

        internal Task<T> GetSettingValueAsync<T>(string name, int? tenantId) where T : struct
        {
            return tenantId.HasValue
                ? SettingManager.GetSettingValueForTenantAsync<T>(name, tenantId.Value)
                : SettingManager.GetSettingValueForApplicationAsync<T>(name);
        }

        public IRepository<UserOrganizationUnit, long> UserOrganizationUnitRepository { get; set; }

        public virtual async Task AddToOrganizationUnitAsync(long userId, long ouId)
        {
            var user = await FindByIdAsync(userId.ToString()) ?? throw new EntityNotFoundException(typeof(TUser), userId);
            if (await UserOrganizationUnitRepository.CountAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == ouId) > 0)
            {
                return;
            }

            await UserOrganizationUnitRepository.InsertAsync(new UserOrganizationUnit(user.TenantId, userId, ouId));
        }

        public virtual async Task<bool> IsInOrganizationUnitAsync(long userId, long ouId)
        {
            return await UserOrganizationUnitRepository.CountAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == ouId) > 0;
        }

        public virtual Task RemoveFromOrganizationUnitAsync(long userId, long ouId)
        {
            return UserOrganizationUnitRepository.DeleteAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == ouId);
        }
    }
}
