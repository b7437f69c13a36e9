/*
 * A feature laid flat, with its parent given by name rather than by nesting; it is mapped from
 * ABP's Feature and keeps its default value as a string.
 */
using Abp.Application.Features;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Editions.Dto
{
    [AutoMapFrom(typeof(Feature))]
    public class FlatFeatureDto
    {
        public string ParentName { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }
    }
}
