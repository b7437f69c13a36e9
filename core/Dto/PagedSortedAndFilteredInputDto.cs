/*
 * Extends ABP's paged and sorted request input with a free-text filter.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Dto
{
    public class PagedSortedAndFilteredInputDto : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }
}
