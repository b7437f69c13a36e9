namespace Peltafen.Compliance.Dto
{
    public class NamePagedSortedAndFilteredWithShowDeletedItemsInputDto : PagedAndFilteredInputDto
    {
    }
}
