/*
 * A grid configuration for list display. It carries the id and the descriptive fields and flags,
 * but not the Config text.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Grids.Dto
{
    [AutoMapFrom(typeof(GridConfig))]
    public class GridConfigListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public bool ShareWithTenant { get; set; }

        public string Description { get; set; }

        public bool Editable { get; set; }

        public string MenuItem { get; set; }
    }
}
