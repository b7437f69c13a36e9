using AutoMapper;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations
{
    /// <summary>
    /// The details row is looked up by OrganizationUnitId when the input has no Id, so the input's
    /// Id must not overwrite the row's key. AutoMapper matches names regardless of case, so the key
    /// Id and the text column ID are each mapped only from themselves.
    /// </summary>
    public class OrganizationUnitMapProfile : Profile
    {
        public OrganizationUnitMapProfile()
        {
            CreateMap<EditOrganizationUnitDetailsInput, OrganizationUnitDetails>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.ID, o => o.Ignore());
            CreateMap<OrganizationUnitDetails, OrganizationUnitDetailsDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.Id));
        }
    }
}
