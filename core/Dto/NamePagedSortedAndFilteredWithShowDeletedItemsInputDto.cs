/*
 * Adds a name filter and a switch for deleted rows to paged, sorted and filtered input.
 */
namespace Peltafen.Compliance.Dto
{
    public class NamePagedSortedAndFilteredWithShowDeletedItemsInputDto : PagedSortedAndFilteredInputDto
    {
        public string Name { get; set; }

        public bool ShowDeletedItems { get; set; }
    }
}
