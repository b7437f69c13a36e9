/*
 * Confirms a subscription payment against a PayPal order, and gives the client the gateway
 * settings it needs to start a checkout. ConfirmPayment loads the stored payment and rejects it
 * unless it is still unpaid. It then fetches the order through a PayPalClient built from the
 * configured client id and secret. Only when the order's gross amount and currency match what is
 * due does it mark the payment paid. GetConfiguration copies selected configuration values into a
 * DTO and never touches a payment.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.UI;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization;
using Abp.Linq.Extensions;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy.Payments.Dto;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class PayPalPaymentAppService : ComplianceAppServiceBase, IPayPalPaymentAppService
    {
        private PayPalGatewayManager _payPalGatewayManager;
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;

        private readonly PayPalPaymentGatewayConfiguration _payPalPaymentGatewayConfiguration;

        public PayPalPaymentAppService(
            PayPalGatewayManager payPalGatewayManager,
            ISubscriptionPaymentRepository subscriptionPaymentRepository,
            PayPalPaymentGatewayConfiguration payPalPaymentGatewayConfiguration
        )
        {
            _payPalGatewayManager = payPalGatewayManager;
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _payPalPaymentGatewayConfiguration = payPalPaymentGatewayConfiguration;
        }

        public async Task ConfirmPayment(long paymentId, string paypalOrderId)
        {
            SubscriptionPayment subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(paymentId);

            // Only a NotPaid payment can be confirmed, so a second confirmation of the same
            // payment stops here before PayPal is contacted.
            if (subscriptionPayment.Status != SubscriptionPaymentStatus.NotPaid)
            {
                throw new UserFriendlyException(L("PaymentAlreadyDone"));
            }

            var clientId = _payPalPaymentGatewayConfiguration.ClientId;
            var secretKey = _payPalPaymentGatewayConfiguration.SecretKey;

            // A new client is built on every call from the configured credentials.
            var client = new PayPalClient(clientId, secretKey);

            var apiResponse = await client.RetrieveOrder(paypalOrderId);

            // Any missing part of the response makes the parse fail, so a null order, result or
            // amount is rejected just like a mismatch. The invariant culture makes "49.90" read as
            // 49.90 whatever the server locale is. The amount must equal TotalAmountDue exactly,
            // and the currency code must match the configured one ignoring case.
            if (!decimal.TryParse(apiResponse?.Result?.GrossAmount?.MonetaryValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var grossAmount) || grossAmount != subscriptionPayment.TotalAmountDue ||
                apiResponse?.Result?.GrossAmount?.CurrencyCode?.ToLower() != _payPalPaymentGatewayConfiguration.ConfiguredCurrency.ToLower())
            {
                throw new UserFriendlyException("Cannot be paid with this amount");
            }

            // AmountPaid grows by the stored Amount, not by the parsed gross amount. The PayPal
            // order id is kept as ExternalPaymentId to link the payment to its order.
            subscriptionPayment.AmountPaid += subscriptionPayment.Amount;
            subscriptionPayment.ExternalPaymentId = paypalOrderId;
            subscriptionPayment.Status = SubscriptionPaymentStatus.Paid;

            // A payment type outside the four listed values throws ArgumentOutOfRangeException,
            // after the fields above have already been set.
            switch (subscriptionPayment.EditionPaymentType)
            {
                case EditionPaymentType.NewRegistration:
                    break;
                case EditionPaymentType.BuyNow:
                    break;
                case EditionPaymentType.Extend:
                    break;
                case EditionPaymentType.Upgrade:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Every value comes straight from the injected configuration, and nothing is read from the
        /// database.
        /// </summary>
        public PayPalConfigurationDto GetConfiguration()
        {
            return new PayPalConfigurationDto
            {
                ClientId = _payPalPaymentGatewayConfiguration.ClientId,
                DemoUsername = _payPalPaymentGatewayConfiguration.DemoUsername,
                DemoPassword = _payPalPaymentGatewayConfiguration.DemoPassword,
                IsActive = _payPalPaymentGatewayConfiguration.IsActive,
                Environment = _payPalPaymentGatewayConfiguration.Environment
            };
        }
    }
}
