/*
 * Paging plus the id of the unit whose roles are listed.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Organizations.Dto
{
    public class GetOrganizationUnitRolesInput : PagedResultRequestDto
    {
        public long Id { get; set; }
    }
}
