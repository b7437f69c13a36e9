/*
 * Has the same fields as OrganizationUnitDetailsDto and can be mapped from it, so a fetched DTO
 * can be edited and sent back.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(OrganizationUnitDetailsDto))]
    public class EditOrganizationUnitDetailsInput : OrganizationUnitDetailsDto
    {
    }
}
