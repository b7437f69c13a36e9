// Stand-in for Abp.ZeroCore's dynamic property store: dynamic properties kept in their table through a
// repository, replacing ABP's null store.
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Threading;

namespace Abp.DynamicEntityProperties
{
    public class DynamicPropertyStore : IDynamicPropertyStore, ITransientDependency
    {
        private readonly IRepository<DynamicProperty> _dynamicPropertyRepository;

        public DynamicPropertyStore(IRepository<DynamicProperty> dynamicPropertyRepository)
        {
            _dynamicPropertyRepository = dynamicPropertyRepository;
        }

        public virtual Task<DynamicProperty> GetAsync(int id)
        {
            return _dynamicPropertyRepository.GetAsync(id);
        }

        public virtual Task<DynamicProperty> GetAsync(string propertyName)
        {
            return _dynamicPropertyRepository.FirstOrDefaultAsync(p => p.PropertyName == propertyName);
        }

        public virtual Task<List<DynamicProperty>> GetAllAsync()
        {
            return _dynamicPropertyRepository.GetAllListAsync();
        }

        public virtual Task AddAsync(DynamicProperty dynamicProperty)
        {
            return _dynamicPropertyRepository.InsertAndGetIdAsync(dynamicProperty);
        }

        /// <summary>
        /// The given entity may be a detached copy: its values go onto the stored row, and it takes the row's
        /// tenant, which the manager's cache key is made of.
        /// </summary>
        public virtual async Task UpdateAsync(DynamicProperty dynamicProperty)
        {
            var stored = await _dynamicPropertyRepository.GetAsync(dynamicProperty.Id);
            // Only name, display name, input type and permission reach the row, and the row's
            // tenant overwrites the argument's. Abp.ZeroCore's store hands the given entity whole
            // to the repository's update.
            stored.PropertyName = dynamicProperty.PropertyName;
            stored.DisplayName = dynamicProperty.DisplayName;
            stored.InputType = dynamicProperty.InputType;
            stored.Permission = dynamicProperty.Permission;
            dynamicProperty.TenantId = stored.TenantId;
        }

        public virtual Task DeleteAsync(int id)
        {
            return _dynamicPropertyRepository.DeleteAsync(id);
        }

        public DynamicProperty Get(int id) => AsyncHelper.RunSync(() => GetAsync(id));

        public DynamicProperty Get(string propertyName) => AsyncHelper.RunSync(() => GetAsync(propertyName));

        public List<DynamicProperty> GetAll() => AsyncHelper.RunSync(GetAllAsync);

        public void Add(DynamicProperty dynamicProperty) => AsyncHelper.RunSync(() => AddAsync(dynamicProperty));

        public void Update(DynamicProperty dynamicProperty) => AsyncHelper.RunSync(() => UpdateAsync(dynamicProperty));

        public void Delete(int id) => AsyncHelper.RunSync(() => DeleteAsync(id));
    }
}
