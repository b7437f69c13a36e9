/*
 * A grid configuration as read back, adding the owner's user id to the update fields.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Grids.Dto
{
    [AutoMapFrom(typeof(GridConfig))]
    public class GridConfigDto : GridConfigUpdateDto
    {
        public long? UserId { get; set; }
    }
}
