/*
 * Receives Stripe webhook posts and parses the body into an event. For a completed checkout
 * session it passes only the session id to the payment app service; events of other types are
 * answered with 200 and nothing else.
 */
using System.IO;
using System.Threading.Tasks;
using Abp.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto;
using Stripe;
using Stripe.Checkout;

namespace Peltafen.Compliance.Web.Controllers
{
    /// <summary>
    /// Stripe's webhook: a completed checkout session is handed to ConfirmPayment, which reads the session back from Stripe
    /// rather than trusting the event.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class StripeController : AbpController
    {
        private readonly IStripePaymentAppService _stripePaymentAppService;

        public StripeController(IStripePaymentAppService stripePaymentAppService)
        {
            _stripePaymentAppService = stripePaymentAppService;
        }

        [HttpPost]
        public async Task<IActionResult> WebHooks()
        {
            // The whole request body is read as text. Passing false lets an event from another
            // Stripe API version parse instead of throwing.
            var stripeEvent = EventUtility.ParseEvent(await new StreamReader(Request.Body).ReadToEndAsync(), false);
            if (stripeEvent.Type == EventTypes.CheckoutSessionCompleted)
            {
                // For this event type the data object is a checkout Session, and only its id is
                // passed on.
                await _stripePaymentAppService.ConfirmPayment(new StripeConfirmPaymentInput { SessionId = ((Session)stripeEvent.Data.Object).Id });
            }

            // Any parsed event of any type ends here with a success status.
            return Ok();
        }
    }
}
