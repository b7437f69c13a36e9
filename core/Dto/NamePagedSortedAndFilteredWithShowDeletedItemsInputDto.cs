namespace Peltafen.Compliance.Dto
{
    public class NamePagedSortedAndFilteredWithShowDeletedItemsInputDto : PagedAndFilteredInputDto
    {
        public bool ShowDeletedItems { get; set; }
    }
}
