/*
 * Confirms a stored payment against a PayPal order id, and returns the PayPal settings meant for
 * callers.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    public interface IPayPalPaymentAppService : IApplicationService
    {
        Task ConfirmPayment(long paymentId, string paypalOrderId);

        PayPalConfigurationDto GetConfiguration();
    }
}
