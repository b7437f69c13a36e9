/*
 * Edits the code, name and symbol of the currency with this Id; IsBase cannot be changed here.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class UpdateCurrencyInput
    {
        public long? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }
    }
}
