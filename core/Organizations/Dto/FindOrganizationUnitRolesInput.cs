/*
 * Paged, filtered role search, optionally limited to one organization unit.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Organizations.Dto
{
    public class FindOrganizationUnitRolesInput : PagedAndFilteredInputDto
    {
        public long? OrganizationUnitId { get; set; }
    }
}
