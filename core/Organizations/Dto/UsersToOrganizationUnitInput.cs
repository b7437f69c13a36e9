/*
 * Several users for one unit, with an optional PositionId; the fields match those of
 * OrganizationUnitUserPosition.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class UsersToOrganizationUnitInput
    {
        public long[] UserIds { get; set; }

        public long OrganizationUnitId { get; set; }

        public long? PositionId { get; set; }
    }
}
