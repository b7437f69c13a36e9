/*
 * One allowed value of a dynamic property, keyed by a long id and mapped both ways with ABP's
 * DynamicPropertyValue.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.DynamicEntityProperties;

namespace Peltafen.Compliance.DynamicEntityProperties.Dto
{
    [AutoMap(typeof(DynamicPropertyValue))]
    public class DynamicPropertyValueDto : EntityDto<long>
    {
        public string Value { get; set; }

        public int DynamicPropertyId { get; set; }
    }
}
