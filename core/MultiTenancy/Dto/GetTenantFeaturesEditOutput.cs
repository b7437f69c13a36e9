/*
 * The edit output pairs flat feature definitions with their current name/value settings; the
 * update input sends new values for the tenant with the given Id.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Editions.Dto;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class GetTenantFeaturesEditOutput
    {
        public List<FlatFeatureDto> Features { get; set; }

        public List<NameValueDto> FeatureValues { get; set; }
    }

    public class UpdateTenantFeaturesInput
    {
        public int Id { get; set; }

        public List<NameValueDto> FeatureValues { get; set; }
    }
}
