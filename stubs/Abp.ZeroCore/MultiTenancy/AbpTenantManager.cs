// Stand-in for Abp.ZeroCore's tenant manager: tenants over the tenant repository (a tenancy name is
// taken once) and the feature values set for a tenant.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.UI;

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

        public IRepository<TenantFeatureSetting, long> TenantFeatureRepository { get; set; }

        public IFeatureManager FeatureManager { get; set; }

        public FeatureValueStore FeatureValueStore { get; set; }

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

        public virtual async Task CreateAsync(TTenant tenant)
        {
            await ValidateTenancyNameAsync(tenant);
            await TenantRepository.InsertAsync(tenant);
        }

        public virtual async Task UpdateAsync(TTenant tenant)
        {
            await ValidateTenancyNameAsync(tenant);
            await TenantRepository.UpdateAsync(tenant);
        }

        public virtual Task DeleteAsync(TTenant tenant)
        {
            return TenantRepository.DeleteAsync(tenant);
        }

        protected virtual async Task ValidateTenancyNameAsync(TTenant tenant)
        {
            // Only uniqueness is checked, with an unlocalized message; ABP's manager also rejects
            // a tenancy name that does not match AbpTenant's TenancyNameRegex.
            if (await TenantRepository.CountAsync(t => t.TenancyName == tenant.TenancyName && t.Id != tenant.Id) > 0)
            {
                throw new UserFriendlyException($"Tenancy name {tenant.TenancyName} is already taken.");
            }
        }

        /// <summary>
        /// The value of every feature for the tenant: its own, else its edition's, else the feature's default.
        /// </summary>
        public virtual async Task<IReadOnlyList<NameValue>> GetFeatureValuesAsync(int tenantId)
        {
            var values = new List<NameValue>();
            foreach (var feature in FeatureManager.GetAll())
            {
                values.Add(new NameValue(feature.Name, await FeatureValueStore.GetValueOrNullAsync(tenantId, feature) ?? feature.DefaultValue));
            }

            return values;
        }

        /// <summary>
        /// Keeps a tenant's own value only where it differs from what the tenant would have without it.
        /// </summary>
        public virtual async Task SetFeatureValuesAsync(int tenantId, params NameValue[] values)
        {
            var tenant = await GetByIdAsync(tenantId);
            foreach (var value in values)
            {
                // FeatureManager.Get throws for an unknown name, which ends the loop with earlier
                // values already written; ABP's SetFeatureValueAsync looks the feature up with
                // GetOrNull and, for an unknown name, only drops any stored value.
                var feature = FeatureManager.Get(value.Name);
                await TenantFeatureRepository.DeleteAsync(f => f.TenantId == tenantId && f.Name == feature.Name);

                var inherited = tenant.EditionId.HasValue
                    ? await FeatureValueStore.GetEditionValueOrNullAsync(tenant.EditionId.Value, feature.Name)
                    : null;
                if (value.Value != (inherited ?? feature.DefaultValue))
                {
                    await TenantFeatureRepository.InsertAsync(new TenantFeatureSetting(tenantId, feature.Name, value.Value));
                }
            }
        }

        public virtual Task ResetAllFeaturesAsync(int tenantId)
        {
            return TenantFeatureRepository.DeleteAsync(f => f.TenantId == tenantId);
        }
    }
}
