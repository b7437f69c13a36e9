/*
 * Wraps a single string value returned for a date input.
 */
namespace Peltafen.Compliance.DemoUiComponents.Dto
{
    public class DateToStringOutput
    {
        public string Value { get; set; }
    }
}
