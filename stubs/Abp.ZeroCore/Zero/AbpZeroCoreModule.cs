// Stand-in for Abp.ZeroCore's module: registers the permission checker, setting store, tenant
// store and per-tenant connection string resolver, notification, auditing, entity history and feature value stores in place of ABP's null defaults, and the Zero setting definitions.
using Abp.Domain.Uow;
using Abp.Modules;
using Abp.MultiTenancy;
using Castle.MicroKernel.Registration;
using Abp.Reflection.Extensions;

namespace Abp.Zero
{
    [DependsOn(typeof(AbpKernelModule))]
    public class AbpZeroCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.Settings.Providers.Add<Configuration.AbpZeroSettingProvider>();
            IocManager.IocContainer.Register(Component.For<IConnectionStringResolver, IDbPerTenantConnectionStringResolver>()
                .ImplementedBy<DbPerTenantConnectionStringResolver>().LifestyleTransient().IsDefault());
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(AbpZeroCoreModule).GetAssembly());
        }
    }
}
