// Stand-in for Abp.ZeroCore's dynamic property value store: the values a dynamic property offers, kept
// in their table through a repository, replacing ABP's null store.
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Threading;

namespace Abp.DynamicEntityProperties
{
    public class DynamicPropertyValueStore : IDynamicPropertyValueStore, ITransientDependency
    {
        private readonly IRepository<DynamicPropertyValue, long> _dynamicPropertyValueRepository;

        public DynamicPropertyValueStore(IRepository<DynamicPropertyValue, long> dynamicPropertyValueRepository)
        {
            _dynamicPropertyValueRepository = dynamicPropertyValueRepository;
        }

        public virtual Task<DynamicPropertyValue> GetAsync(long id)
        {
            return _dynamicPropertyValueRepository.GetAsync(id);
        }

        public virtual Task<List<DynamicPropertyValue>> GetAllValuesOfDynamicPropertyAsync(int dynamicPropertyId)
        {
            return _dynamicPropertyValueRepository.GetAllListAsync(v => v.DynamicPropertyId == dynamicPropertyId);
        }

        public virtual Task AddAsync(DynamicPropertyValue dynamicPropertyValue)
        {
            return _dynamicPropertyValueRepository.InsertAndGetIdAsync(dynamicPropertyValue);
        }

        /// <summary>
        /// The given entity may be a detached copy: its values go onto the stored row.
        /// </summary>
        public virtual async Task UpdateAsync(DynamicPropertyValue dynamicPropertyValue)
        {
            // Only Value and DynamicPropertyId are copied onto the row loaded by the given Id, so
            // its other fields, such as TenantId, keep their stored values. An Id with no row
            // fails in GetAsync before anything is copied. ABP's store instead passes the given
            // entity to the repository's UpdateAsync.
            var stored = await _dynamicPropertyValueRepository.GetAsync(dynamicPropertyValue.Id);
            stored.Value = dynamicPropertyValue.Value;
            stored.DynamicPropertyId = dynamicPropertyValue.DynamicPropertyId;
        }

        public virtual Task DeleteAsync(long id)
        {
            return _dynamicPropertyValueRepository.DeleteAsync(id);
        }

        public virtual Task CleanValuesAsync(int dynamicPropertyId)
        {
            return _dynamicPropertyValueRepository.DeleteAsync(v => v.DynamicPropertyId == dynamicPropertyId);
        }

        public DynamicPropertyValue Get(long id) => AsyncHelper.RunSync(() => GetAsync(id));

        public List<DynamicPropertyValue> GetAllValuesOfDynamicProperty(int dynamicPropertyId) => AsyncHelper.RunSync(() => GetAllValuesOfDynamicPropertyAsync(dynamicPropertyId));

        public void Add(DynamicPropertyValue dynamicPropertyValue) => AsyncHelper.RunSync(() => AddAsync(dynamicPropertyValue));

        public void Update(DynamicPropertyValue dynamicPropertyValue) => AsyncHelper.RunSync(() => UpdateAsync(dynamicPropertyValue));

        public void Delete(long id) => AsyncHelper.RunSync(() => DeleteAsync(id));

        public void CleanValues(int dynamicPropertyId) => AsyncHelper.RunSync(() => CleanValuesAsync(dynamicPropertyId));
    }
}
