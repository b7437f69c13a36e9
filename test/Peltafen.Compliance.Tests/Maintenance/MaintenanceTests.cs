/*
 * Tests tenant maintenance from three sides: the app service lists tenants, stores an InProgress
 * history row and queues a background job; the worker queues one such job for every listed tenant;
 * and the background job clears customer data of its tenant. The constructor logs in as host admin
 * and resolves the service once for all tests. Tenants are added straight through the db context,
 * and results are read back from MaintenanceHistories and from the waiting jobs of the background
 * job store.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.UI;
using Newtonsoft.Json;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Maintenance;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Tests.Agent;
using Xunit;

namespace Peltafen.Compliance.Tests.Maintenance
{
    public class MaintenanceTests : ComplianceTestBase
    {
        private readonly IMaintenanceApplicationService _maintenanceAppService;

        public MaintenanceTests()
        {
            // Done before the maintenance service is resolved in the lines below.
            StaticContainer.Forward(LocalIocManager, typeof(IDbContextResolver));
            LoginAsHostAdmin();
            _maintenanceAppService = Resolve<IMaintenanceApplicationService>();
        }

        /// <summary>
        /// Saves each tenant in its own context call and returns its generated id; a null
        /// connection string is allowed.
        /// </summary>
        private int AddTenant(string name, string connectionString)
        {
            return UsingDbContext(c =>
            {
                var tenant = c.Tenants.Add(new Tenant(name, name) { ConnectionString = connectionString, IsActive = true }).Entity;
                c.SaveChanges();
                return tenant.Id;
            });
        }

        [Fact]
        public async Task Maintenance_of_a_listed_tenant_stores_a_history_row_and_queues_the_job_and_an_unknown_tenant_is_refused()
        {
            // Of the three tenants, only the one with a full connection string is expected in the
            // list; the one whose connection string is "Compliance" and the one with none are left
            // out.
            var acme = AddTenant("Acme", "Host=db;Database=acme");
            AddTenant("Shared", "Compliance");
            AddTenant("Plain", null);

            var listed = await _maintenanceAppService.GetTenantsForUIList(new PagedSortedAndFilteredInputDto());
            await _maintenanceAppService.ExecuteMaintenanceProcessForTenant(new MaintenanceProcessExecutionRequest
            {
                TargetTenantId = acme,
                MaintenanceType = "Manual",
                DbCleanUpSelectionCommand = new DbCleanUpSelectionCommand { IsCleanUpHistoricEntries = true, DbCleanUpHistoryYearsNumber = 5 }
            });

            Assert.Equal(new[] { acme }, listed.Items.Select(t => t.Id));
            var history = UsingDbContext(c => c.MaintenanceHistories.Single());
            Assert.Equal((acme, "Manual", MaintenanceStatus.InProgress), (history.TargetTenantId, history.MaintenanceType, history.Status));
            // The job args are stored as JSON, so they are deserialized to check that the queued
            // job points at the same tenant and history row and carries the five years of the
            // request.
            var args = JsonConvert.DeserializeObject<JobArgs>(Assert.Single(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(10)).JobArgs);
            Assert.Equal((acme, history.Id, 5), (args.TargetTenantId, args.HistoryId, args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber));
            // Tenant 999 was never added, so the request is refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _maintenanceAppService.ExecuteMaintenanceProcessForTenant(new MaintenanceProcessExecutionRequest { TargetTenantId = 999 }));
        }

        [Fact]
        public async Task The_worker_queues_the_maintenance_of_every_listed_tenant()
        {
            // More tenants than a page of the host list.
            var tenants = Enumerable.Range(1, 11).Select(i => AddTenant("Tenant" + i, "Host=db;Database=tenant" + i)).ToArray();
            // As in the web host, whose request filters take the place of the interceptors, no call opens a unit of work of its own.
            Resolve<IUnitOfWorkDefaultOptions>().ConventionalUowSelectors.Clear();
            // A periodic run has no signed-in user.
            AbpSession.UserId = null;
            // Registered by hand before it is resolved.
            LocalIocManager.Register<ComplianceMaintenanceWorker<Tenant, User>>();
            var worker = Resolve<ComplianceMaintenanceWorker<Tenant, User>>();

            // DoWork is non-public and takes no arguments, so reflection runs one pass
            // synchronously instead of waiting for the worker's period.
            worker.GetType().GetMethod("DoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(worker, null);

            // Ordering by tenant id gives the ids in creation order, which is the order of the
            // array: one history row per tenant, all 11 of them.
            Assert.Equal(tenants, UsingDbContext(c => c.MaintenanceHistories.OrderBy(h => h.TargetTenantId).Select(h => h.TargetTenantId).ToArray()));
            // A page of 20 is more than the 11 jobs expected, so no job is cut off by the page
            // size.
            Assert.Equal(11, (await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(20)).Count);
        }

        [Fact]
        public async Task The_attachment_step_clears_the_identification_of_its_tenants_customers_but_ACP_ones_without_ssn()
        {
            var acme = AddTenant("Acme", "Host=db;Database=acme");
            UsingDbContext(c =>
            {
                // One row of each case: an ACP customer of the tenant without ssn, a KWC customer
                // of the tenant with ssn, and a customer of tenant 1.
                c.KwcSsnCustomers.AddRange(
                    new KwcSsnCustomer { TenantId = acme, KwcName = "ACP", City = "Bern" },
                    new KwcSsnCustomer { TenantId = acme, KwcName = "KWC", Ssn = "756.1", City = "Bern" },
                    new KwcSsnCustomer { TenantId = 1, KwcName = "KWC", Ssn = "756.2", City = "Basel" });
                return c.SaveChanges();
            });
            var args = new JobArgs { TargetTenantId = acme, DbCleanUpSelectionCommand = new DbCleanUpSelectionCommand() };
            // Set through the string indexer of the args; DbCleanUpSelectionCommand is left at its
            // defaults.
            args["RecalcCountersDbCommand"] = "False";

            await Resolve<MaintenanceAsyncBackgroundJob>().ExecuteAsync(args);

            // Ordering by Id returns the rows in the order they were added, so only the middle
            // one, the tenant's KWC customer with ssn, is expected to lose its city.
            var customers = UsingDbContext(c => c.KwcSsnCustomers.OrderBy(k => k.Id).Select(k => k.City).ToArray());
            Assert.Equal(new[] { "Bern", null, "Basel" }, customers);
        }
    }
}
