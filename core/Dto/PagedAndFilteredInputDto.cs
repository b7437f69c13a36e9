/*
 * ABP's paged request input with a free-text filter added.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Dto
{
    public class PagedAndFilteredInputDto : PagedResultRequestDto
    {
        public string Filter { get; set; }
    }
}
