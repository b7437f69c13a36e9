/*
 * Gives each test class instance its own database, starts the modules on it and logs in as a
 * tenant admin. Parallel runs are switched off for the whole assembly, so only one instance and
 * its database are active at a time. The login helpers set AbpSession by reading the seeded admin
 * rows. The data helpers write through a new context on this instance's connection string.
 */
using System.Linq;
using Abp.TestBase;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peltafen.Compliance.Tests
{
    /// <summary>
    /// Boots the real modules on a fresh copy of the seeded database, logged in as the Default tenant's admin.
    /// </summary>
    public abstract class ComplianceTestBase : AbpIntegratedTestBase<ComplianceTestModule>
    {
        /// <summary>
        /// Points at this instance's copy of the database and is used by every UsingDbContext call
        /// and by Dispose.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// ABP is started only after the database copy exists, and the login then reads from that
        /// copy.
        /// </summary>
        protected ComplianceTestBase() : base(initializeAbp: false)
        {
            _connectionString = TestDatabase.Create();
            InitializeAbp();
            LoginAsDefaultTenantAdmin();
        }

        protected void LoginAsHostAdmin()
        {
            // Host users have a null TenantId, so the tenant is cleared and the user is looked up
            // with TenantId null. Single throws unless there is exactly one such admin.
            AbpSession.TenantId = null;
            AbpSession.UserId = UsingDbContext(context => context.Users.Single(u => u.TenantId == null && u.UserName == User.AdminUserName).Id);
        }

        protected void LoginAsDefaultTenantAdmin()
        {
            var tenantId = UsingDbContext(context => context.Tenants.Single(t => t.TenancyName == Tenant.DefaultTenantName).Id);
            AbpSession.TenantId = tenantId;
            AbpSession.UserId = UsingDbContext(context => context.Users.Single(u => u.TenantId == tenantId && u.UserName == User.AdminUserName).Id);
        }

        protected long CreateUser(string userName)
        {
            return UsingDbContext(context =>
            {
                // The row bypasses the user manager, so NormalizedUserName is filled in by hand as
                // the upper-invariant user name.
                var user = context.Users.Add(new User { TenantId = AbpSession.TenantId, UserName = userName, NormalizedUserName = userName.ToUpperInvariant(), Name = userName, Surname = "T", EmailAddress = userName + "@t.local" }).Entity;
                context.SaveChanges();
                return user.Id;
            });
        }

        protected int AddEdition(string name, decimal? monthlyPrice)
        {
            return UsingDbContext(context =>
            {
                var edition = context.SubscribableEditions.Add(new SubscribableEdition { Name = name, DisplayName = name, MonthlyPrice = monthlyPrice }).Entity;
                context.SaveChanges();
                return edition.Id;
            });
        }

        protected T UsingDbContext<T>(System.Func<ComplianceDbContext, T> func)
        {
            return TestDatabase.UsingDbContext(_connectionString, func);
        }

        public override void Dispose()
        {
            // Shuts ABP down first, then drops this instance's database.
            base.Dispose();
            TestDatabase.Drop(_connectionString);
        }
    }
}
