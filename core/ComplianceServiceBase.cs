/*
 * Gives derived services that are not domain services the same localization source that
 * ComplianceDomainServiceBase sets.
 */
using Abp;

namespace Peltafen.Compliance
{
    public abstract class ComplianceServiceBase : AbpServiceBase
    {
        protected ComplianceServiceBase()
        {
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }
    }
}
