/*
 * Paged, filtered province request limited to one country by PaisId.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Commons
{
    public class ProvinciaListInput : PagedAndFilteredInputDto
    {
        public long PaisId { get; set; }
    }
}
