// Stand-in for Abp.ZeroCore's login manager: checks tenant, user name or e-mail, lockout, password
// and activity, and builds the claims of a successful login. Failed passwords lock the user out for
// a while when the lockout settings say so.
using System;
using System.Security.Claims;
using System.Transactions;
using System.Threading.Tasks;
using Abp.Authorization.Roles;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Runtime.Security;
using Abp.Zero.Configuration;

namespace Abp.Authorization
{
    public class AbpLogInManager<TTenant, TRole, TUser> : ITransientDependency
        where TTenant : AbpTenant<TUser>
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        private readonly AbpUserManager<TRole, TUser> _userManager;
        private readonly IRepository<TTenant> _tenantRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public AbpLogInManager(AbpUserManager<TRole, TUser> userManager, IRepository<TTenant> tenantRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _userManager = userManager;
            _tenantRepository = tenantRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual async Task<AbpLoginResult<TTenant, TUser>> LoginAsync(string userNameOrEmailAddress, string plainPassword, string tenancyName = null)
        {
            // A unit of work of its own, so that a failed attempt is counted even when the request fails.
            using var uow = _unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew);
            var result = await LoginInternalAsync(userNameOrEmailAddress, plainPassword, tenancyName);
            await uow.CompleteAsync();
            return result;
        }

        protected virtual async Task<AbpLoginResult<TTenant, TUser>> LoginInternalAsync(string userNameOrEmailAddress, string plainPassword, string tenancyName)
        {
            TTenant tenant = null;
            if (!string.IsNullOrWhiteSpace(tenancyName))
            {
                tenant = await _tenantRepository.FirstOrDefaultAsync(t => t.TenancyName == tenancyName);
                if (tenant == null)
                {
                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.InvalidTenancyName);
                }

                if (!tenant.IsActive)
                {
                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.TenantIsNotActive, tenant);
                }
            }

            using (_unitOfWorkManager.Current.SetTenantId(tenant?.Id))
            {
                var user = await _userManager.FindByNameOrEmailAsync(userNameOrEmailAddress);
                if (user == null)
                {
                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.InvalidUserNameOrEmailAddress, tenant);
                }

                var lockOutEnabled = await _userManager.GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.UserLockOut.IsEnabled, user.TenantId);
                if (lockOutEnabled && user.LockoutEndDateUtc > DateTime.UtcNow)
                {
                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.LockedOut, tenant, user);
                }

                // No login attempt is recorded for any outcome, unlike Abp.ZeroCore, which saves
                // one per login.
                if (!await _userManager.CheckPasswordAsync(user, plainPassword))
                {
                    if (lockOutEnabled && ++user.AccessFailedCount >= await _userManager.GetSettingValueAsync<int>(AbpZeroSettingNames.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout, user.TenantId))
                    {
                        user.AccessFailedCount = 0;
                        user.LockoutEndDateUtc = DateTime.UtcNow.AddSeconds(await _userManager.GetSettingValueAsync<int>(AbpZeroSettingNames.UserManagement.UserLockOut.DefaultAccountLockoutSeconds, user.TenantId));
                    }

                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.InvalidPassword, tenant, user);
                }

                user.AccessFailedCount = 0;

                // No e-mail confirmation check follows. Abp.ZeroCore returns
                // UserEmailIsNotConfirmed here when its settings require a confirmed address.
                if (!user.IsActive)
                {
                    return new AbpLoginResult<TTenant, TUser>(AbpLoginResultType.UserIsNotActive, tenant, user);
                }

                return new AbpLoginResult<TTenant, TUser>(tenant, user, CreateIdentity(user));
            }
        }

        /// <summary>
        /// Only user id, name and tenant claims are added. Abp.ZeroCore takes the identity from its
        /// user claims principal factory, which adds the claims ASP.NET Core Identity gives a user.
        /// </summary>
        protected virtual ClaimsIdentity CreateIdentity(TUser user)
        {
            var identity = new ClaimsIdentity("Bearer");
            identity.AddClaim(new Claim(AbpClaimTypes.UserId, user.Id.ToString()));
            identity.AddClaim(new Claim(AbpClaimTypes.UserName, user.UserName));
            if (user.TenantId.HasValue)
            {
                identity.AddClaim(new Claim(AbpClaimTypes.TenantId, user.TenantId.Value.ToString()));
            }

            return identity;
        }
    }
}
