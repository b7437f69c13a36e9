/*
 * Paged, filtered branch request with an optional BranchOfficeId.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Commons
{
    public class SucursalListInput : PagedAndFilteredInputDto
    {
        public int? BranchOfficeId { get; set; }
    }
}
