/*
 * Names one dynamic property and one entity instance whose values are to be cleared.
 */
namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    public class CleanValuesInput
    {
        public int DynamicPropertyId { get; set; }

        public string EntityId { get; set; }
    }
}
