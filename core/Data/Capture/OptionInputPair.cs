/*
 * Replaces an imported input value with the output value of an option.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class OptionInputPair
    {
        public string InputValue { get; set; }

        public string OutputValue { get; set; }
    }
}
