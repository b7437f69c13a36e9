/*
 * Text used to filter the list of grid configurations.
 */
namespace Peltafen.Compliance.Grids.Dto
{
    public class GridConfigListFilterDto
    {
        public string Filter { get; set; }
    }
}
