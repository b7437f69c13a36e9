/*
 * Paging plus the id of the unit whose users are listed.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Organizations.Dto
{
    public class GetOrganizationUnitUsersInput : PagedResultRequestDto
    {
        public long Id { get; set; }
    }
}
