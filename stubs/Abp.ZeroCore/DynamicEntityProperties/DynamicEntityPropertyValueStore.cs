// Stand-in for Abp.ZeroCore's dynamic entity property value store: the values each entity record holds
// for its dynamic properties, kept in their table through repositories, replacing ABP's null store.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Linq;
using Abp.Threading;

namespace Abp.DynamicEntityProperties
{
    public class DynamicEntityPropertyValueStore : IDynamicEntityPropertyValueStore, ITransientDependency
    {
        private readonly IRepository<DynamicEntityPropertyValue, long> _dynamicEntityPropertyValueRepository;

        public DynamicEntityPropertyValueStore(IRepository<DynamicEntityPropertyValue, long> dynamicEntityPropertyValueRepository)
        {
            _dynamicEntityPropertyValueRepository = dynamicEntityPropertyValueRepository;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; } = NullAsyncQueryableExecuter.Instance;

        public virtual Task<DynamicEntityPropertyValue> GetAsync(long id)
        {
            return _dynamicEntityPropertyValueRepository.GetAsync(id);
        }

        public virtual Task AddAsync(DynamicEntityPropertyValue dynamicEntityPropertyValue)
        {
            return _dynamicEntityPropertyValueRepository.InsertAndGetIdAsync(dynamicEntityPropertyValue);
        }

        /// <summary>
        /// The given entity may be a detached copy: its values go onto the stored row.
        /// </summary>
        public virtual async Task UpdateAsync(DynamicEntityPropertyValue dynamicEntityPropertyValue)
        {
            var stored = await _dynamicEntityPropertyValueRepository.GetAsync(dynamicEntityPropertyValue.Id);
            // Only value, entity id and entity property id reach the row. Abp.ZeroCore's store
            // hands the given entity whole to the repository's update.
            stored.Value = dynamicEntityPropertyValue.Value;
            stored.EntityId = dynamicEntityPropertyValue.EntityId;
            stored.DynamicEntityPropertyId = dynamicEntityPropertyValue.DynamicEntityPropertyId;
        }

        public virtual Task DeleteAsync(long id)
        {
            return _dynamicEntityPropertyValueRepository.DeleteAsync(id);
        }

        public virtual Task<List<DynamicEntityPropertyValue>> GetValuesAsync(int dynamicEntityPropertyId, string entityId)
        {
            return _dynamicEntityPropertyValueRepository.GetAllListAsync(v => v.DynamicEntityPropertyId == dynamicEntityPropertyId && v.EntityId == entityId);
        }

        public virtual Task<List<DynamicEntityPropertyValue>> GetValuesAsync(string entityFullName, string entityId)
        {
            return AsyncQueryableExecuter.ToListAsync(_dynamicEntityPropertyValueRepository.GetAll().Where(v => v.DynamicEntityProperty.EntityFullName == entityFullName && v.EntityId == entityId));
        }

        public virtual Task<List<DynamicEntityPropertyValue>> GetValuesAsync(string entityFullName, string entityId, int dynamicPropertyId)
        {
            return AsyncQueryableExecuter.ToListAsync(_dynamicEntityPropertyValueRepository.GetAll().Where(v =>
                v.DynamicEntityProperty.EntityFullName == entityFullName && v.EntityId == entityId && v.DynamicEntityProperty.DynamicPropertyId == dynamicPropertyId));
        }

        /// <summary>
        /// Values of every entity property that uses the given dynamic property.
        /// </summary>
        public virtual Task<List<DynamicEntityPropertyValue>> GetAllValuesOfDynamicPropertyAsync(int dynamicPropertyId)
        {
            return AsyncQueryableExecuter.ToListAsync(_dynamicEntityPropertyValueRepository.GetAll().Where(v => v.DynamicEntityProperty.DynamicPropertyId == dynamicPropertyId));
        }

        public virtual Task CleanValuesAsync(int dynamicEntityPropertyId, string entityId)
        {
            return _dynamicEntityPropertyValueRepository.DeleteAsync(v => v.DynamicEntityPropertyId == dynamicEntityPropertyId && v.EntityId == entityId);
        }

        public DynamicEntityPropertyValue Get(long id) => AsyncHelper.RunSync(() => GetAsync(id));

        public void Add(DynamicEntityPropertyValue dynamicEntityPropertyValue) => AsyncHelper.RunSync(() => AddAsync(dynamicEntityPropertyValue));

        public void Update(DynamicEntityPropertyValue dynamicEntityPropertyValue) => AsyncHelper.RunSync(() => UpdateAsync(dynamicEntityPropertyValue));

        public void Delete(long id) => AsyncHelper.RunSync(() => DeleteAsync(id));

        public List<DynamicEntityPropertyValue> GetValues(int dynamicEntityPropertyId, string entityId) => AsyncHelper.RunSync(() => GetValuesAsync(dynamicEntityPropertyId, entityId));

        public List<DynamicEntityPropertyValue> GetValues(string entityFullName, string entityId) => AsyncHelper.RunSync(() => GetValuesAsync(entityFullName, entityId));

        public List<DynamicEntityPropertyValue> GetValues(string entityFullName, string entityId, int dynamicPropertyId) => AsyncHelper.RunSync(() => GetValuesAsync(entityFullName, entityId, dynamicPropertyId));

        public void CleanValues(int dynamicEntityPropertyId, string entityId) => AsyncHelper.RunSync(() => CleanValuesAsync(dynamicEntityPropertyId, entityId));
    }
}
