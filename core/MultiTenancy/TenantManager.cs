using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.IdentityFramework;
using Abp.Localization;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy
{
    public class TenantManager : AbpTenantManager<Tenant, User>
    {
        public TenantManager(IRepository<Tenant> tenantRepository) : base(tenantRepository)
        {
        }

        public IEnumerable<Tenant> GetAllActiveList()
        {
            return TenantRepository.GetAllList(t => t.IsActive);
        }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public RoleManager RoleManager { get; set; }

        public UserManager UserManager { get; set; }

        public IRepository<UserRole, long> UserRoleRepository { get; set; }

        public ILocalizationManager LocalizationManager { get; set; }

        /// <summary>
        /// Creates the tenant and its admin user in a unit of work of its own and returns the tenant's id.
        /// Without a template the tenant is itself a template and gets the static roles, the admin one
        /// holding every tenant permission and given to the admin user; a tenant made from a template
        /// takes its roles from the template afterwards.
        /// </summary>
        public virtual async Task<int> CreateWithAdminUserAsync(
            string tenancyName,
            string name,
            string adminPassword,
            string adminEmailAddress,
            bool isActive,
            int? editionId,
            bool shouldChangePasswordOnNextLogin,
            bool sendActivationEmail,
            DateTime? subscriptionEndDate,
            bool isInTrialPeriod,
            int? templateId)
        {
            using (var uow = UnitOfWorkManager.Begin())
            {
                var tenant = new Tenant(tenancyName, name)
                {
                    IsActive = isActive,
                    EditionId = editionId,
                    SubscriptionEndDateUtc = subscriptionEndDate,
                    IsInTrialPeriod = isInTrialPeriod,
                    Services = templateId.HasValue ? Tenant.MasterServices : Tenant.TemplateServices
                };

                await CreateAsync(tenant);
                await UnitOfWorkManager.Current.SaveChangesAsync();

                using (UnitOfWorkManager.Current.SetTenantId(tenant.Id))
                {
                    var adminUser = new User
                    {
                        TenantId = tenant.Id,
                        UserName = AppConsts.DefaultAdminUserName,
                        Name = AppConsts.DefaultAdminName,
                        Surname = AppConsts.DefaultAdminSurname,
                        EmailAddress = adminEmailAddress,
                        IsActive = true,
                        IsEmailConfirmed = !sendActivationEmail,
                        ShouldChangePasswordOnNextLogin = shouldChangePasswordOnNextLogin
                    };
                    adminUser.SetNormalizedNames();

                    await UserManager.InitializeOptionsAsync(tenant.Id);
                    (await UserManager.CreateAsync(adminUser, adminPassword)).CheckErrors(LocalizationManager);
                    await UnitOfWorkManager.Current.SaveChangesAsync();

                    if (!templateId.HasValue)
                    {
                        await CreateStaticRolesAsync(tenant.Id, adminUser.Id);
                    }
                }

                await uow.CompleteAsync();
                return tenant.Id;
            }
        }

        /// <summary>
        /// Creates the tenant's static roles, the admin one holding every tenant permission and given to the admin user.
        /// </summary>
        public virtual async Task CreateStaticRolesAsync(int tenantId, long adminUserId)
        {
            var adminRole = new Role(tenantId, StaticRoleNames.Tenants.Admin, StaticRoleNames.Tenants.Admin) { IsStatic = true };
            (await RoleManager.CreateAsync(adminRole)).CheckErrors(LocalizationManager);
            (await RoleManager.CreateAsync(new Role(tenantId, StaticRoleNames.Tenants.User, StaticRoleNames.Tenants.User) { IsStatic = true, IsDefault = true })).CheckErrors(LocalizationManager);
            (await RoleManager.CreateAsync(new Role(tenantId, StaticRoleNames.Tenants.Leader, StaticRoleNames.Tenants.Leader) { IsStatic = true })).CheckErrors(LocalizationManager);

            await RoleManager.GrantAllPermissionsAsync(adminRole);
            await UserRoleRepository.InsertAsync(new UserRole(tenantId, adminUserId, adminRole.Id));
        }

        /// <summary>
        /// A trial runs the trial days from today; otherwise the subscription ends when it was set to, or
        /// now when nothing has been paid for it yet.
        /// </summary>
        public virtual Task<IdentityResult> UpdateSubscriptionDateForPaidEditionAsync(Tenant tenant, bool isTrial)
        {
            tenant.IsInTrialPeriod = isTrial;
            tenant.SubscriptionEndDateUtc = isTrial
                ? DateTime.UtcNow.Date.AddDays(AppConsts.DefaultTrialDayCount)
                : tenant.SubscriptionEndDateUtc ?? DateTime.UtcNow;

            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Sets the tenant's subscription as a payment leaves it; a null edition keeps the tenant's edition.
        /// </summary>
        public virtual async Task UpdateTenantAsync(int tenantId, bool isActive, bool isInTrialPeriod, SubscriptionPaymentPeriodType paymentPeriodType, DateTime subscriptionEndDateUtc, int? editionId)
        {
            var tenant = await GetByIdAsync(tenantId);
            tenant.IsActive = isActive;
            tenant.IsInTrialPeriod = isInTrialPeriod;
            tenant.SubscriptionPeriodType = paymentPeriodType;
            tenant.SubscriptionEndDateUtc = subscriptionEndDateUtc;
            tenant.EditionId = editionId ?? tenant.EditionId;
            await UpdateAsync(tenant);
        }

        /// <summary>
        /// Takes the edition and subscription of newValues into the tenant; its names and the rest stay as they are.
        /// </summary>
        public virtual async Task UpdateTenantAsync(int tenantId, bool isInTrialPeriod, Tenant newValues)
        {
            var tenant = await GetByIdAsync(tenantId);
            tenant.IsInTrialPeriod = isInTrialPeriod;
            tenant.EditionId = newValues.EditionId;
            tenant.SubscriptionEndDateUtc = newValues.SubscriptionEndDateUtc;
            tenant.SubscriptionPeriodType = newValues.SubscriptionPeriodType;
            tenant.IsUpgradePaymentWaiting = newValues.IsUpgradePaymentWaiting;
            await UpdateAsync(tenant);
        }
    }
}
