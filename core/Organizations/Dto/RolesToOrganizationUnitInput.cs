/*
 * Several role ids to attach to one organization unit.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class RolesToOrganizationUnitInput
    {
        public int[] RoleIds { get; set; }

        public long OrganizationUnitId { get; set; }
    }
}
