/*
 * Async domain operations on grid configurations. CreateAsync returns the same entity after it is
 * inserted.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.Grids
{
    public interface IGridConfigManager
    {
        Task<GridConfig> CreateAsync(GridConfig gridConfig);

        Task ShareAsync(long id, bool share);

        Task<GridConfig> DuplicateAsync(long id);
    }
}
