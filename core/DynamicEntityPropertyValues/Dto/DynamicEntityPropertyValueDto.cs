/*
 * A value that one entity instance holds for a dynamic entity property, with the entity id kept as
 * a string; AutoMap maps it with ABP's DynamicEntityPropertyValue.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.DynamicEntityProperties;

namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    [AutoMap(typeof(DynamicEntityPropertyValue))]
    public class DynamicEntityPropertyValueDto : EntityDto<long>
    {
        public string Value { get; set; }

        public string EntityId { get; set; }

        public int DynamicEntityPropertyId { get; set; }
    }
}
