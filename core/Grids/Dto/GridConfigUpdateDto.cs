/*
 * The create fields plus the Id of the configuration to change.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Grids.Dto
{
    [AutoMapTo(typeof(GridConfig))]
    public class GridConfigUpdateDto : GridConfigCreateDto
    {
        public long Id { get; set; }
    }
}
