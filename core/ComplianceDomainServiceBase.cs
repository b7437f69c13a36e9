/*
 * Makes every derived domain service look up its localized text in the
 * ComplianceConsts.LocalizationSourceName source.
 */
using Abp.Domain.Services;

namespace Peltafen.Compliance
{
    public abstract class ComplianceDomainServiceBase : DomainService
    {
        protected ComplianceDomainServiceBase()
        {
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }
    }
}
