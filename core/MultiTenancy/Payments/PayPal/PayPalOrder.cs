namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    public class PayPalOrder
    {
        public string Id { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// What PayPal has captured for the order; null while nothing is.
        /// </summary>
        public PayPalMoney GrossAmount { get; set; }
    }
}
