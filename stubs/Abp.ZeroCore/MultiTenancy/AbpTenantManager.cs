// Stand-in for Abp.ZeroCore's tenant manager: tenant lookups over the tenant repository.
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Services;

namespace Abp.MultiTenancy
{
    public class AbpTenantManager<TTenant, TUser> : IDomainService
        where TTenant : AbpTenant<TUser>
        where TUser : AbpUserBase
    {
        public AbpTenantManager(IRepository<TTenant> tenantRepository)
        {
            TenantRepository = tenantRepository;
        }

        protected IRepository<TTenant> TenantRepository { get; }

        public virtual IQueryable<TTenant> Tenants => TenantRepository.GetAll();

        public virtual TTenant GetById(int id)
        {
            return TenantRepository.Get(id);
        }

        public virtual Task<TTenant> GetByIdAsync(int id)
        {
            return TenantRepository.GetAsync(id);
        }

        public virtual Task<TTenant> FindByIdAsync(int id)
        {
            return TenantRepository.FirstOrDefaultAsync(id);
        }

        public virtual Task<TTenant> FindByTenancyNameAsync(string tenancyName)
        {
            return TenantRepository.FirstOrDefaultAsync(t => t.TenancyName == tenancyName);
        }
    }
}
