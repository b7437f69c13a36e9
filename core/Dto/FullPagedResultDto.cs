/*
 * Builds an ABP paged result from any sequence, copying the items into a list so the result holds
 * them after one enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Dto
{
    public class FullPagedResultDto<T> : PagedResultDto<T>
    {
        public FullPagedResultDto()
        {
        }

        public FullPagedResultDto(int totalCount, IEnumerable<T> items)
            : base(totalCount, items.ToList())
        {
        }
    }
}
