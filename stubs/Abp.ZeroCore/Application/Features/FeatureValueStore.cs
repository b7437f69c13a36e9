// Stand-in for Abp.Zero's feature value store: a tenant's own value, else the value of its edition;
// null lets the feature checker take the feature's default.
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Threading;

namespace Abp.Application.Features
{
    public class FeatureValueStore : IFeatureValueStore, ITransientDependency
    {
        private readonly IRepository<TenantFeatureSetting, long> _tenantFeatureRepository;
        private readonly IRepository<EditionFeatureSetting, long> _editionFeatureRepository;
        private readonly ITenantCache _tenantCache;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public FeatureValueStore(
            IRepository<TenantFeatureSetting, long> tenantFeatureRepository,
            IRepository<EditionFeatureSetting, long> editionFeatureRepository,
            ITenantCache tenantCache,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _tenantFeatureRepository = tenantFeatureRepository;
            _editionFeatureRepository = editionFeatureRepository;
            _tenantCache = tenantCache;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual Task<string> GetValueOrNullAsync(int tenantId, Feature feature)
        {
            return _unitOfWorkManager.WithUnitOfWorkAsync(async () =>
            {
                using (_unitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    // Each call here queries the tables directly. Abp.Zero's store reads tenant
                    // and edition values through its caches instead.
                    var tenantValue = await _tenantFeatureRepository.FirstOrDefaultAsync(f => f.TenantId == tenantId && f.Name == feature.Name);
                    if (tenantValue != null)
                    {
                        return tenantValue.Value;
                    }
                }

                var editionId = _tenantCache.GetOrNull(tenantId)?.EditionId;
                return editionId.HasValue ? await GetEditionValueOrNullAsync(editionId.Value, feature.Name) : null;
            });
        }

        public virtual string GetValueOrNull(int tenantId, Feature feature)
        {
            return AsyncHelper.RunSync(() => GetValueOrNullAsync(tenantId, feature));
        }

        public virtual async Task<string> GetEditionValueOrNullAsync(int editionId, string featureName)
        {
            return (await _editionFeatureRepository.FirstOrDefaultAsync(f => f.EditionId == editionId && f.Name == featureName))?.Value;
        }
    }
}
