using AutoMapper;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations
{
    /// <summary>
    /// The details row is looked up by OrganizationUnitId when the input has no Id, so the input's
    /// Id must not overwrite the row's key.
    /// </summary>
    public class OrganizationUnitMapProfile : Profile
    {
        public OrganizationUnitMapProfile()
        {
            CreateMap<EditOrganizationUnitDetailsInput, OrganizationUnitDetails>()
                .ForMember(d => d.Id, o => o.Ignore());
        }
    }
}
