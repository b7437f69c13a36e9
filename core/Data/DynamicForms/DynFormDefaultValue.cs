/*
 * The default value of a control: its type and its value as text.
 */
namespace Peltafen.Compliance.Data.DynamicForms
{
    public class DynFormDefaultValue
    {
        public DynFormDefaultValueType ValueTypeId { get; set; }

        public string Value { get; set; }
    }
}
