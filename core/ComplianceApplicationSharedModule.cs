/*
 * Empty ABP module whose DependsOn makes the core module load before it.
 */
using Abp.Modules;

namespace Peltafen.Compliance
{
    [DependsOn(typeof(ComplianceCoreModule))]
    public class ComplianceApplicationSharedModule : AbpModule
    {
    }
}
