/*
 * A new parameter's name and its RegulationTypeId.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class ParameterCreatorInput
    {
        public string Name { get; set; }

        public long RegulationTypeId { get; set; }
    }
}
