/*
 * One role id (int) and one unit id (long).
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class RoleToOrganizationUnitInput
    {
        public int RoleId { get; set; }

        public long OrganizationUnitId { get; set; }
    }
}
