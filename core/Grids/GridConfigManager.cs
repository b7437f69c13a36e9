/*
 * Creates, shares and copies grid configurations through the repository. A copy is stamped with
 * the user of the current session.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Runtime.Session;

namespace Peltafen.Compliance.Grids
{
    public class GridConfigManager : IGridConfigManager, ITransientDependency
    {
        private readonly IRepository<GridConfig, long> _gridConfigRepository;
        private readonly IAbpSession _abpSession;

        public GridConfigManager(IRepository<GridConfig, long> gridConfigRepository, IAbpSession abpSession)
        {
            _gridConfigRepository = gridConfigRepository;
            _abpSession = abpSession;
        }

        public async Task<GridConfig> CreateAsync(GridConfig gridConfig)
        {
            // The new id is set on the object that was passed in, and that same object is
            // returned, so callers get it with its key.
            await _gridConfigRepository.InsertAndGetIdAsync(gridConfig);
            return gridConfig;
        }

        public async Task ShareAsync(long id, bool share)
        {
            // Throws if no configuration has this id. Nothing here saves the flag change, so it
            // persists only through the caller's unit of work.
            var gridConfig = await _gridConfigRepository.GetAsync(id);
            gridConfig.ShareWithTenant = share;
        }

        /// <summary>
        /// The copy belongs to the current user and is not shared.
        /// </summary>
        public async Task<GridConfig> DuplicateAsync(long id)
        {
            var gridConfig = await _gridConfigRepository.GetAsync(id);
            // TenantId and ShareWithTenant are not copied from the source. A session with no user
            // leaves UserId null.
            return await CreateAsync(new GridConfig
            {
                UserId = _abpSession.UserId,
                Name = gridConfig.Name,
                Description = gridConfig.Description,
                MenuItem = gridConfig.MenuItem,
                Editable = gridConfig.Editable,
                Config = gridConfig.Config
            });
        }
    }
}
