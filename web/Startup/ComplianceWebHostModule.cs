/*
 * Configures the web host module. PreInitialize points the default connection string and a static
 * application configuration at the injected IConfiguration, sets the tenant id resolve key, and
 * exposes the application module's services as controllers. PostInitialize seeds the database and
 * runs every IHostDataSyncronizationService in ascending Order, one after another. Only after that
 * does it register and add the background workers, so they start after seeding and synchronization
 * have finished.
 */
using System.Linq;
using Abp.AspNetCore;
using Abp.AspNetCore.Configuration;
using Abp.AspNetCore.SignalR;
using Abp.Modules;
using Abp.Reflection.Extensions;
using Abp.Threading;
using Abp.Threading.BackgroundWorkers;
using Microsoft.Extensions.Configuration;
using Peltafen.Compliance.Alerts;
using Peltafen.Compliance.Auditing;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Documents;
using Peltafen.Compliance.Maintenance;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.EntityFrameworkCore.Seed;

namespace Peltafen.Compliance.Web.Startup
{
    [DependsOn(typeof(ComplianceApplicationModule), typeof(ComplianceStandInsModule), typeof(AbpAspNetCoreModule), typeof(AbpAspNetCoreSignalRModule))]
    public class ComplianceWebHostModule : AbpModule
    {
        private readonly IConfiguration _configuration;

        public ComplianceWebHostModule(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public override void PreInitialize()
        {
            Configuration.DefaultNameOrConnectionString = _configuration.GetConnectionString("Default");
            // This static field is filled here in PreInitialize, so it is already set before
            // Initialize and PostInitialize run.
            Compliance.Configuration.Startup._appConfiguration = _configuration;
            Configuration.MultiTenancy.TenantIdResolveKey = "Abp.TenantId";
            Configuration.Modules.AbpAspNetCore().CreateControllersForAppServices(typeof(ComplianceApplicationModule).GetAssembly());
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(ComplianceWebHostModule).GetAssembly());
        }

        public override void PostInitialize()
        {
            SeedHelper.SeedDb(IocManager, Configuration.DefaultNameOrConnectionString, _configuration["App:DefaultAdminPassword"]);
            IocManager.Resolve<IBackgroundWorkerManager>().Add(IocManager.Resolve<ExpiredAuditLogDeleterWorker>());
            // AsyncHelper.RunSync blocks on each synchronization, so the next one, and the worker
            // setup below it, begins only after the previous one has completed.
            foreach (var synchronization in IocManager.ResolveAll<IHostDataSyncronizationService>().OrderBy(s => s.Order))
            {
                AsyncHelper.RunSync(() => synchronization.SyncronizeAcrossDatabasesAsync());
            }
            IocManager.Register<ComplianceMaintenanceWorker<Tenant, User>>();
            IocManager.Resolve<IBackgroundWorkerManager>().Add(IocManager.Resolve<ComplianceMaintenanceWorker<Tenant, User>>());
            IocManager.Register<AuditoriaIncumplimientoWorker<Tenant, User>>();
            IocManager.Resolve<IBackgroundWorkerManager>().Add(IocManager.Resolve<AuditoriaIncumplimientoWorker<Tenant, User>>());
            IocManager.Resolve<IBackgroundWorkerManager>().Add(IocManager.Resolve<DocumentsJob>());
        }
    }
}
