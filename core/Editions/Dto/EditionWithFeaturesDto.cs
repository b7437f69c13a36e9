/*
 * Pairs an edition with the values of its features, given as name and value pairs.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Editions.Dto
{
    public class EditionWithFeaturesDto
    {
        public EditionSelectDto Edition { get; set; }

        public List<NameValueDto> FeatureValues { get; set; }
    }
}
