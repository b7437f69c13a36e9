// Stand-in for Abp.ZeroCore's dynamic entity property store: which dynamic properties each entity type
// has, kept in their table through a repository, replacing ABP's null store.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Linq;
using Abp.Threading;

namespace Abp.DynamicEntityProperties
{
    public class DynamicEntityPropertyStore : IDynamicEntityPropertyStore, ITransientDependency
    {
        private readonly IRepository<DynamicEntityProperty> _dynamicEntityPropertyRepository;

        public DynamicEntityPropertyStore(IRepository<DynamicEntityProperty> dynamicEntityPropertyRepository)
        {
            _dynamicEntityPropertyRepository = dynamicEntityPropertyRepository;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; } = NullAsyncQueryableExecuter.Instance;

        public virtual async Task<DynamicEntityProperty> GetAsync(int id)
        {
            return await AsyncQueryableExecuter.FirstOrDefaultAsync(WithDynamicProperty().Where(p => p.Id == id))
                   ?? throw new EntityNotFoundException(typeof(DynamicEntityProperty), id);
        }

        public virtual Task<List<DynamicEntityProperty>> GetAllAsync()
        {
            return AsyncQueryableExecuter.ToListAsync(WithDynamicProperty());
        }

        public virtual Task<List<DynamicEntityProperty>> GetAllAsync(string entityFullName)
        {
            return AsyncQueryableExecuter.ToListAsync(WithDynamicProperty().Where(p => p.EntityFullName == entityFullName));
        }

        public virtual Task AddAsync(DynamicEntityProperty dynamicEntityProperty)
        {
            return _dynamicEntityPropertyRepository.InsertAndGetIdAsync(dynamicEntityProperty);
        }

        /// <summary>
        /// The given entity may be a detached copy: its values go onto the stored row, and it takes the row's
        /// tenant, which the manager's cache key is made of.
        /// </summary>
        public virtual async Task UpdateAsync(DynamicEntityProperty dynamicEntityProperty)
        {
            var stored = await _dynamicEntityPropertyRepository.GetAsync(dynamicEntityProperty.Id);
            // Only the entity type name and dynamic property id reach the row, and the row's
            // tenant overwrites the argument's. Abp.ZeroCore's store hands the given entity whole
            // to the repository's update.
            stored.EntityFullName = dynamicEntityProperty.EntityFullName;
            stored.DynamicPropertyId = dynamicEntityProperty.DynamicPropertyId;
            dynamicEntityProperty.TenantId = stored.TenantId;
        }

        public virtual Task DeleteAsync(int id)
        {
            return _dynamicEntityPropertyRepository.DeleteAsync(id);
        }

        public DynamicEntityProperty Get(int id) => AsyncHelper.RunSync(() => GetAsync(id));

        public List<DynamicEntityProperty> GetAll() => AsyncHelper.RunSync(() => GetAllAsync());

        public List<DynamicEntityProperty> GetAll(string entityFullName) => AsyncHelper.RunSync(() => GetAllAsync(entityFullName));

        public void Add(DynamicEntityProperty dynamicEntityProperty) => AsyncHelper.RunSync(() => AddAsync(dynamicEntityProperty));

        public void Update(DynamicEntityProperty dynamicEntityProperty) => AsyncHelper.RunSync(() => UpdateAsync(dynamicEntityProperty));

        public void Delete(int id) => AsyncHelper.RunSync(() => DeleteAsync(id));

        private IQueryable<DynamicEntityProperty> WithDynamicProperty()
        {
            return _dynamicEntityPropertyRepository.GetAllIncluding(p => p.DynamicProperty);
        }
    }
}
