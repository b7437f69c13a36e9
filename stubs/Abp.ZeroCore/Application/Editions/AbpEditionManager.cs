// Stand-in for Abp.ZeroCore's edition manager: editions and the feature values set for them.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Domain.Repositories;
using Abp.Domain.Services;

namespace Abp.Application.Editions
{
    public class AbpEditionManager : IDomainService
    {
        public AbpEditionManager(IRepository<Edition> editionRepository)
        {
            EditionRepository = editionRepository;
        }

        protected IRepository<Edition> EditionRepository { get; }

        public IFeatureManager FeatureManager { get; set; }

        /// <summary>
        /// Unlike Abp.ZeroCore, which takes the feature value store through the constructor, this
        /// stub leaves it a settable property, so feature value reads fail until it is set.
        /// </summary>
        public FeatureValueStore FeatureValueStore { get; set; }

        public virtual IQueryable<Edition> Editions => EditionRepository.GetAll();

        public virtual Task<Edition> GetByIdAsync(int id)
        {
            return EditionRepository.GetAsync(id);
        }

        public virtual Task<Edition> FindByIdAsync(int id)
        {
            return EditionRepository.FirstOrDefaultAsync(id);
        }

        /// <summary>
        /// The value of every feature for the edition: the value set for it, else the feature's default.
        /// </summary>
        public virtual async Task<IReadOnlyList<NameValue>> GetFeatureValuesAsync(int editionId)
        {
            var values = new List<NameValue>();
            foreach (var feature in FeatureManager.GetAll())
            {
                values.Add(new NameValue(feature.Name, await GetFeatureValueOrNullAsync(editionId, feature.Name) ?? feature.DefaultValue));
            }

            return values;
        }

        public virtual Task<string> GetFeatureValueOrNullAsync(int editionId, string featureName)
        {
            return FeatureValueStore.GetEditionValueOrNullAsync(editionId, featureName);
        }
    }
}
