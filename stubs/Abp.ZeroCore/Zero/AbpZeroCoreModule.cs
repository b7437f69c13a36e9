// Stand-in for Abp.ZeroCore's module: registers the permission checker, setting store and tenant
// store in place of ABP's null defaults.
using Abp.Modules;
using Abp.Reflection.Extensions;

namespace Abp.Zero
{
    [DependsOn(typeof(AbpKernelModule))]
    public class AbpZeroCoreModule : AbpModule
    {
        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(AbpZeroCoreModule).GetAssembly());
        }
    }
}
