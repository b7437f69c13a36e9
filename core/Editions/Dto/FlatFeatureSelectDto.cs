/*
 * The flat feature shape under its own name for edition selection; it adds no members.
 */
using Abp.Application.Features;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Editions.Dto
{
    [AutoMapFrom(typeof(Feature))]
    public class FlatFeatureSelectDto : FlatFeatureDto
    {
    }
}
