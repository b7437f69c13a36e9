/*
 * Paged and sorted query input with an optional document type Id as a filter.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class GetDocumentsInputDto : PagedAndSortedInputDto
    {
        public long? DocumentType { get; set; }
    }
}
