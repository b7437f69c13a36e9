/*
 * Tests anonymous tenant sign-up. The constructor clears the session's tenant and user, so each
 * call runs with no one signed in. It also adds a paid edition whose id is kept for the facts,
 * while edition 1 serves as the free one. Each fact registers through Input, then reads the tenant
 * and admin rows back from the context to check subscription dates, the trial flag, activation and
 * the admin account.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Authorization;
using Abp.Configuration;
using Abp.UI;
using Microsoft.AspNetCore.Identity;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class TenantRegistrationAppServiceTests : ComplianceTestBase
    {
        private readonly ITenantRegistrationAppService _service;
        private readonly int _paidEditionId;

        public TenantRegistrationAppServiceTests()
        {
            AbpSession.TenantId = null;
            AbpSession.UserId = null;
            _service = Resolve<ITenantRegistrationAppService>();
            // A monthly price of 20 makes this edition paid. The facts expect it to be listed
            // after the seeded Standard edition.
            _paidEditionId = UsingDbContext(c =>
            {
                var edition = c.SubscribableEditions.Add(new SubscribableEdition { Name = "Pro", DisplayName = "Pro", MonthlyPrice = 20 }).Entity;
                c.SaveChanges();
                return edition.Id;
            });
        }

        [Fact]
        public async Task A_tenant_signing_up_for_the_free_edition_gets_the_trial_days_and_its_admin()
        {
            // A free start sets the end date to today (UTC) plus the default trial day count, and
            // does not flag the tenant as in trial.
            var output = await _service.RegisterTenant(Input("acme", 1, SubscriptionStartType.Free));

            var tenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == output.TenantId));
            var admin = UsingDbContext(c => c.Users.Single(u => u.TenantId == output.TenantId));
            Assert.Equal(DateTime.UtcNow.Date.AddDays(AppConsts.DefaultTrialDayCount), tenant.SubscriptionEndDateUtc);
            Assert.False(tenant.IsInTrialPeriod);
            Assert.Equal(("admin", "admin@acme.local", true), (admin.UserName, admin.EmailAddress, output.IsTenantActive));
            // The stored password is a hash, so it is checked with the hasher instead of being
            // compared as text.
            Assert.Equal(PasswordVerificationResult.Success, new PasswordHasher<User>().VerifyHashedPassword(admin, admin.Password, "Acme123qwe"));
            // Registration leaves at least one notification for the new admin, and that admin is
            // granted the tenant dashboard.
            Assert.True(UsingDbContext(c => c.UserNotifications.Any(n => n.UserId == admin.Id)));
            Assert.True(await Resolve<IPermissionChecker>().IsGrantedAsync(new UserIdentifier(output.TenantId, admin.Id), AppPermissions.Pages_Tenant_Dashboard));
        }

        [Fact]
        public async Task A_paid_edition_runs_its_trial_or_ends_until_it_is_paid()
        {
            var trial = await _service.RegisterTenant(Input("trial", _paidEditionId, SubscriptionStartType.Trial));
            // The setting is turned off only after the trial tenant is registered, so it affects
            // only the paid sign-up.
            await Resolve<ISettingManager>().ChangeSettingForApplicationAsync(AppSettings.TenantManagement.IsNewRegisteredTenantActiveByDefault, "false");
            var paid = await _service.RegisterTenant(Input("paid", _paidEditionId, SubscriptionStartType.Paid));

            var trialTenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == trial.TenantId));
            var paidTenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == paid.TenantId));
            Assert.Equal((true, DateTime.UtcNow.Date.AddDays(AppConsts.DefaultTrialDayCount)), (trialTenant.IsInTrialPeriod, trialTenant.SubscriptionEndDateUtc));
            Assert.False(paidTenant.IsInTrialPeriod);
            // A paid start gets an end date no later than now, so the subscription stays over
            // until a payment is made.
            Assert.True(paidTenant.SubscriptionEndDateUtc <= DateTime.UtcNow);
            Assert.Equal((false, false), (paid.IsTenantActive, paid.IsEmailConfirmationRequired));
        }

        [Fact]
        public async Task Signing_up_is_refused_while_the_default_tenant_is_in_trial()
        {
            UsingDbContext(c =>
            {
                // With the Default tenant in trial, registration throws and no row for the new
                // tenancy name is left behind.
                c.Tenants.Single(t => t.TenancyName == Tenant.DefaultTenantName).IsInTrialPeriod = true;
                return c.SaveChanges();
            });

            var error = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.RegisterTenant(Input("acme", 1, SubscriptionStartType.Free)));

            Assert.Equal("You can not register while the default tenant is in its trial period.", error.Message);
            Assert.False(UsingDbContext(c => c.Tenants.Any(t => t.TenancyName == "acme")));
        }

        [Fact]
        public async Task Editions_are_offered_cheapest_first_with_their_visible_features()
        {
            var output = await _service.GetEditionsForSelect();
            var edition = await _service.GetEdition(_paidEditionId);

            // Editions come back cheapest first. Every feature appears with a value in each
            // edition, so the counts match.
            Assert.Equal(new[] { "Standard", "Pro" }, output.EditionsWithFeatures.Select(e => e.Edition.Name));
            Assert.Contains(output.AllFeatures, f => f.Name == "CompliancePlatform.Banks");
            Assert.Equal(output.AllFeatures.Count, output.EditionsWithFeatures[0].FeatureValues.Count);
            Assert.Equal((20m, false), (edition.MonthlyPrice.Value, edition.IsFree));
        }

        /// <summary>
        /// The admin email is built from the tenancy name, and the password is the same for every
        /// sign-up.
        /// </summary>
        private static RegisterTenantInput Input(string name, int editionId, SubscriptionStartType startType)
        {
            return new RegisterTenantInput
            {
                TenancyName = name,
                Name = name,
                AdminEmailAddress = $"admin@{name}.local",
                AdminPassword = "Acme123qwe",
                EditionId = editionId,
                SubscriptionStartType = startType
            };
        }
    }
}
