// Stand-in for Abp.ZeroCore's module: registers the permission checker, setting store and tenant
// store, notification, auditing, entity history and feature value stores in place of ABP's null defaults, and the Zero setting definitions.
using Abp.Modules;
using Abp.Reflection.Extensions;

namespace Abp.Zero
{
    [DependsOn(typeof(AbpKernelModule))]
    public class AbpZeroCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.Settings.Providers.Add<Configuration.AbpZeroSettingProvider>();
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(AbpZeroCoreModule).GetAssembly());
        }
    }
}
