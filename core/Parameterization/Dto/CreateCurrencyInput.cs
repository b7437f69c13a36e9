/*
 * Fields for a new currency. There is no Id, and IsBase can be set here but not through
 * UpdateCurrencyInput.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class CreateCurrencyInput
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }

        public bool IsBase { get; set; }
    }
}
