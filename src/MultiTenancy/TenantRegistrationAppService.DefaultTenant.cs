/*
 * Looks up the tenant whose tenancy name is the default one, for the registration service.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.MultiTenancy
{
    public partial class TenantRegistrationAppService
    {
        private Task<Tenant> GetDefaultTenantAsync()
        {
            return TenantManager.FindByTenancyNameAsync(Tenant.DefaultTenantName);
        }
    }
}
