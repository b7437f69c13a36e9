/*
 * Moves unit Id under NewParentId; a null NewParentId moves it to the root.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class MoveOrganizationUnitInput
    {
        public long Id { get; set; }

        public long? NewParentId { get; set; }
    }
}
