/*
 * The fields a caller supplies for a new grid configuration. It maps onto GridConfig, and the
 * tenant and owning user are not among these fields.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Grids.Dto
{
    [AutoMapTo(typeof(GridConfig))]
    public class GridConfigCreateDto
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string MenuItem { get; set; }

        public bool ShareWithTenant { get; set; }

        public bool Editable { get; set; }

        public string Config { get; set; }
    }
}
