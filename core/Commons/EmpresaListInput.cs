/*
 * Paged and filtered request for companies that adds no fields of its own.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Commons
{
    public class EmpresaListInput : PagedAndFilteredInputDto
    {
    }
}
