using System.Collections.Generic;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.MultiTenancy
{
    public class TenantManager : AbpTenantManager<Tenant, User>
    {
        public TenantManager(IRepository<Tenant> tenantRepository) : base(tenantRepository)
        {
        }

        public IEnumerable<Tenant> GetAllActiveList()
        {
            return TenantRepository.GetAllList(t => t.IsActive);
        }
    }
}
