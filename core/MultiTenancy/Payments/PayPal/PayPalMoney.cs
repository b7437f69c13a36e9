/*
 * Currency code and amount text; PayPalClient writes the amount in invariant format.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    public class PayPalMoney
    {
        public string CurrencyCode { get; set; }

        public string MonetaryValue { get; set; }
    }
}
