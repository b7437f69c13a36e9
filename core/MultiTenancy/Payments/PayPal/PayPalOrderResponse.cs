using System.Net;

namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    public class PayPalOrderResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Null when PayPal knows no such order.
        /// </summary>
        public PayPalOrder Result { get; set; }
    }
}
