/*
 * Picks one entity instance, by entity full name and string id, whose dynamic property values are
 * wanted.
 */
namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    public class GetAllDynamicEntityPropertyValuesInput
    {
        public string EntityFullName { get; set; }

        public string EntityId { get; set; }
    }
}
