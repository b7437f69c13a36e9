/*
 * Renames a parameter type found by its nullable Id.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class UpdateParameterTypeInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }
    }
}
