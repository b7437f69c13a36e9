/*
 * Flat unit row with parent and level, filled through the constructor. Unlike in
 * OrganizationUnitDto, ParentId is not nullable here, so a root's parent must be given as a
 * number.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class OrganizationUnitWithLevelDto
    {
        public OrganizationUnitWithLevelDto(long id, long parentId, string displayName, int level)
        {
            Id = id;
            ParentId = parentId;
            DisplayName = displayName;
            Level = level;
        }

        public long Id { get; set; }

        public long ParentId { get; set; }

        public string DisplayName { get; set; }

        public int Level { get; set; }
    }
}
