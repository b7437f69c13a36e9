// Stand-in for Abp.Zero's tenant cache and tenant store: read-through lookups of tenants by id or name,
// the connection string decrypted as the tenant service stores it encrypted.
using System;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Security;

namespace Abp.MultiTenancy
{
    public class TenantCacheItem
    {
        public int Id { get; set; }

        public string TenancyName { get; set; }

        public int? EditionId { get; set; }

        public string ConnectionString { get; set; }
    }

    public interface ITenantCache
    {
        TenantCacheItem GetOrNull(int tenantId);

        TenantCacheItem GetOrNull(string tenancyName);
    }

    public class TenantCache<TTenant, TUser> : ITenantCache, ITransientDependency
        where TTenant : AbpTenant<TUser>
        where TUser : AbpUserBase
    {
        private readonly IRepository<TTenant> _tenantRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public TenantCache(IRepository<TTenant> tenantRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _tenantRepository = tenantRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual TenantCacheItem GetOrNull(int tenantId)
        {
            return Find(t => t.Id == tenantId);
        }

        public virtual TenantCacheItem GetOrNull(string tenancyName)
        {
            return Find(t => t.TenancyName == tenancyName);
        }

        private TenantCacheItem Find(System.Linq.Expressions.Expression<Func<TTenant, bool>> predicate)
        {
            // Every lookup queries the repository inside a new unit of work; ABP's TenantCache
            // keeps these items in ICacheManager caches and serves repeat lookups by id or tenancy
            // name from them.
            return _unitOfWorkManager.WithUnitOfWork(() =>
            {
                var tenant = _tenantRepository.FirstOrDefault(predicate);
                return tenant == null ? null : new TenantCacheItem
                {
                    Id = tenant.Id,
                    TenancyName = tenant.TenancyName,
                    EditionId = tenant.EditionId,
                    ConnectionString = string.IsNullOrEmpty(tenant.ConnectionString) ? null : SimpleStringCipher.Instance.Decrypt(tenant.ConnectionString)
                };
            });
        }
    }

    public class TenantStore : ITenantStore, ITransientDependency
    {
        private readonly ITenantCache _tenantCache;

        public TenantStore(ITenantCache tenantCache)
        {
            _tenantCache = tenantCache;
        }

        public TenantInfo Find(int tenantId)
        {
            return ToTenantInfo(_tenantCache.GetOrNull(tenantId));
        }

        public TenantInfo Find(string tenancyName)
        {
            return ToTenantInfo(_tenantCache.GetOrNull(tenancyName));
        }

        private static TenantInfo ToTenantInfo(TenantCacheItem tenant)
        {
            return tenant == null ? null : new TenantInfo(tenant.Id, tenant.TenancyName);
        }
    }
}
