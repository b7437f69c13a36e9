/*
 * Paged request input that also carries a sorting string, as ABP's sorted request interface
 * expects.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Dto
{
    public class PagedAndSortedInputDto : PagedResultRequestDto, ISortedResultRequest
    {
        public string Sorting { get; set; }
    }
}
