/*
 * Renames a parameter or changes its RegulationTypeId, found by nullable Id.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class UpdateParameterInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public long RegulationTypeId { get; set; }
    }
}
