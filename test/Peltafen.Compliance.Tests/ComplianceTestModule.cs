using Abp.Modules;
using Abp.TestBase;
using Castle.Windsor.MsDependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Peltafen.Compliance.Identity;

namespace Peltafen.Compliance.Tests
{
    [DependsOn(typeof(ComplianceApplicationModule), typeof(AbpTestBaseModule))]
    public class ComplianceTestModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.DefaultNameOrConnectionString = TestDatabase.Current;
            Configuration.BackgroundJobs.IsJobExecutionEnabled = false;
        }

        public override void Initialize()
        {
            var services = new ServiceCollection();
            IdentityRegistrar.Register(services);
            WindsorRegistrationHelper.CreateServiceProvider(IocManager.IocContainer, services);
        }
    }
}
