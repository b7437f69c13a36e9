/*
 * Links a dynamic property to an entity type by its full name; AutoMap maps it both ways with
 * ABP's DynamicEntityProperty, keyed by an int id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.DynamicEntityProperties;

namespace Peltafen.Compliance.DynamicEntityProperties.Dto
{
    [AutoMap(typeof(DynamicEntityProperty))]
    public class DynamicEntityPropertyDto : EntityDto
    {
        public string EntityFullName { get; set; }

        public int DynamicPropertyId { get; set; }
    }
}
