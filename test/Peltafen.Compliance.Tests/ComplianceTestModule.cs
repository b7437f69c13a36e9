using Abp.BackgroundJobs;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Modules;
using Abp.TestBase;
using Castle.Core.Logging;
using Castle.Facilities.Logging;
using Castle.Windsor.MsDependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Identity;
using Peltafen.Compliance.Tests.Chat;

namespace Peltafen.Compliance.Tests
{
    [DependsOn(typeof(ComplianceApplicationModule), typeof(ComplianceStandInsModule), typeof(AbpTestBaseModule))]
    public class ComplianceTestModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.DefaultNameOrConnectionString = TestDatabase.Current;
            Configuration.BackgroundJobs.IsJobExecutionEnabled = false;
            // Jobs are kept, not run, so that a test can see what was enqueued and run it itself.
            Configuration.ReplaceService<IBackgroundJobStore, InMemoryBackgroundJobStore>(DependencyLifeStyle.Singleton);
            // As in the host, services are handed a logger (here one that writes nowhere).
            IocManager.IocContainer.AddFacility<LoggingFacility>(f => f.LogUsing<NullLogFactory>());
        }

        public override void Initialize()
        {
            var services = new ServiceCollection();
            IdentityRegistrar.Register(services);
            WindsorRegistrationHelper.CreateServiceProvider(IocManager.IocContainer, services);
            // The web host's SignalR communicator is not loaded here; this one keeps what it was told.
            IocManager.Register<IChatCommunicator, RecordingChatCommunicator>();
        }
    }
}
