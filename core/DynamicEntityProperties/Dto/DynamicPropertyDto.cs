/*
 * Describes a dynamic property: its name, display name, input type and required permission.
 * AutoMap maps it both ways with ABP's DynamicProperty.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.DynamicEntityProperties;

namespace Peltafen.Compliance.DynamicEntityProperties.Dto
{
    [AutoMap(typeof(DynamicProperty))]
    public class DynamicPropertyDto : EntityDto
    {
        public string PropertyName { get; set; }

        public string DisplayName { get; set; }

        public string InputType { get; set; }

        public string Permission { get; set; }
    }
}
