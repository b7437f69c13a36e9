/*
 * Wraps a single string value returned to the client.
 */
namespace Peltafen.Compliance.DemoUiComponents.Dto
{
    public class StringOutput
    {
        public string Value { get; set; }
    }
}
