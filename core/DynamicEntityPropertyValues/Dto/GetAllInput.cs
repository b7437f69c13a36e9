/*
 * Selects the dynamic property whose entity values are to be listed.
 */
namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    public class GetAllInput
    {
        public int DynamicPropertyId { get; set; }
    }
}
