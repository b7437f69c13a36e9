/*
 * Names a new unit; a null ParentId makes it a root.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class CreateOrganizationUnitInput
    {
        public long? ParentId { get; set; }

        public string DisplayName { get; set; }
    }
}
