/*
 * Read view of a Level with its name, optional parent and integer Level, mapped from the entity by
 * matching names.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(Level))]
    public class LevelDto : EntityDto<long>
    {
        public string Name { get; set; }

        public long? ParentId { get; set; }

        public int Level { get; set; }
    }
}
