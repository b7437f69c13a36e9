/*
 * Tenant cache bound to this app's Tenant and User types; all of its behavior comes from ABP's
 * generic TenantCache.
 */
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.MultiTenancy
{
    public class TenantCache : TenantCache<Tenant, User>
    {
        public TenantCache(IRepository<Tenant> tenantRepository, IUnitOfWorkManager unitOfWorkManager)
            : base(tenantRepository, unitOfWorkManager)
        {
        }
    }
}
