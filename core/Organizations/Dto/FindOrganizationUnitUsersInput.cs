/*
 * Paged, filtered user search with an optional unit id and an OnlyGetMembers flag.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Organizations.Dto
{
    public class FindOrganizationUnitUsersInput : PagedAndFilteredInputDto
    {
        public long? OrganizationUnitId { get; set; }

        public bool OnlyGetMembers { get; set; }
    }
}
