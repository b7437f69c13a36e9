/*
 * Pairs an entity's full name with its CLR type name, for the entities that have dynamic
 * properties.
 */
namespace Peltafen.Compliance.DynamicEntityProperties.Dto
{
    public class GetAllEntitiesHasDynamicPropertyOutput
    {
        public string EntityFullName { get; set; }

        public string ClrTypeName { get; set; }
    }
}
