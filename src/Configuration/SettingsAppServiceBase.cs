/*
 * Base class for settings application services, adding the edition manager and tenant settings
 * cache as properties the container can set.
 */
using Peltafen.Compliance.Configuration.Tenants;
using Peltafen.Compliance.Editions;

namespace Peltafen.Compliance.Configuration
{
    public abstract class SettingsAppServiceBase : ComplianceAppServiceBase
    {
        public EditionManager EditionManager { get; set; }

        public TenantSettingsCache TenantSettingsCache { get; set; }
    }
}
