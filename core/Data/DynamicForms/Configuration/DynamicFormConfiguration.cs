/*
 * Reads, for one tenant and entity, the form configuration in use: the active row with the highest
 * Version. It can also mark that row as in use. Each call opens its own unit of work with the
 * tenant filter set to the given tenant, so the result does not depend on the caller's session.
 * The synchronous methods block on their async versions.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Data.DynamicForms.Configuration
{
    /// <summary>
    /// The form configuration of an entity of a tenant as it is used now: its active version, the highest.
    /// </summary>
    public class DynamicFormConfiguration
    {
        private readonly int _tenantId;
        private readonly string _entityName;
        private readonly IRepository<DynamicFormConfig, long> _repository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        private DynamicFormConfiguration(int tenantId, string entityName)
        {
            _tenantId = tenantId;
            _entityName = entityName;
            // Both services come from the global IoC container and are not released by this class.
            _repository = IocManager.Instance.Resolve<IRepository<DynamicFormConfig, long>>();
            _unitOfWorkManager = IocManager.Instance.Resolve<IUnitOfWorkManager>();
        }

        public static DynamicFormConfiguration GetDynamicFormConfigurationServices(int tenantId, string entityName)
        {
            return new DynamicFormConfiguration(tenantId, entityName);
        }

        public DynamicFormConfig GetConfig()
        {
            return GetConfigAsync().GetAwaiter().GetResult();
        }

        public async Task<DynamicFormConfig> GetConfigAsync()
        {
            using (var uow = _unitOfWorkManager.Begin())
            using (_unitOfWorkManager.Current.SetTenantId(_tenantId))
            {
                // All active rows of the entity are loaded, and the highest Version is chosen in
                // memory. When there is none, the result is null.
                var config = (await _repository.GetAllListAsync(x => x.EntityName == _entityName && x.IsActive))
                    .OrderByDescending(x => x.Version)
                    .FirstOrDefault();
                await uow.CompleteAsync();
                return config;
            }
        }

        public void TracksInUse()
        {
            // Blocks the calling thread until the async version finishes.
            TracksInUseAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Marks the configuration in use, so that it is kept.
        /// </summary>
        public async Task TracksInUseAsync()
        {
            using (var uow = _unitOfWorkManager.Begin())
            using (_unitOfWorkManager.Current.SetTenantId(_tenantId))
            {
                var config = (await _repository.GetAllListAsync(x => x.EntityName == _entityName && x.IsActive))
                    .OrderByDescending(x => x.Version)
                    .First();
                config.InUse = true;
                // Completing the unit of work saves the changed InUse flag.
                await uow.CompleteAsync();
            }
        }
    }
}
