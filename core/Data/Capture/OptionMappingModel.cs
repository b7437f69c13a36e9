/*
 * An input value and the option key it maps to.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class OptionMappingModel
    {
        public string InputValue { get; set; }

        public string OutputValue { get; set; }
    }
}
