/*
 * Fetches one PayPal order in two requests: a client-credentials token exchange, then an order
 * read with the bearer token. The order's id and status are copied as returned, and its gross
 * amount is rebuilt from completed captures only. ApiBase and HttpHandler are static, so setting
 * either one changes every instance's later calls.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    /// <summary>
    /// Reads orders from PayPal's REST API with the host's client id and secret.
    /// </summary>
    public class PayPalClient
    {
        /// <summary>
        /// The API and the transport every client uses: PayPalGatewayManager sets the API, the billing stand-in the transport.
        /// </summary>
        public static Uri ApiBase { get; set; } = new Uri("https://api-m.sandbox.paypal.com/");

        public static HttpMessageHandler HttpHandler { get; set; } = new HttpClientHandler();

        private readonly string _clientId;
        private readonly string _secret;

        public PayPalClient(string clientId, string secret)
        {
            _clientId = clientId;
            _secret = secret;
        }

        /// <summary>
        /// The order, with the sum of its completed captures as its gross amount.
        /// </summary>
        public async Task<PayPalOrderResponse> RetrieveOrder(string orderId)
        {
            // disposeHandler is false, so disposing this client leaves the shared handler usable
            // for the next call. Relative paths below resolve against ApiBase, which must end in a
            // slash if it has a path, or its last segment would be replaced.
            using var client = new HttpClient(HttpHandler, false) { BaseAddress = ApiBase };

            var tokenRequest = new HttpRequestMessage(HttpMethod.Post, "v1/oauth2/token")
            {
                Content = new StringContent("grant_type=client_credentials", Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            // The Basic credentials are the base64 of the client id, a colon and the secret.
            tokenRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_clientId + ":" + _secret)));
            var tokenResponse = await client.SendAsync(tokenRequest);
            // A refused token request throws here, before any order read is attempted.
            tokenResponse.EnsureSuccessStatusCode();
            using var token = JsonDocument.Parse(await tokenResponse.Content.ReadAsStringAsync());

            // Escaping keeps an order id that contains slashes or query characters inside one path
            // segment.
            var orderRequest = new HttpRequestMessage(HttpMethod.Get, "v2/checkout/orders/" + Uri.EscapeDataString(orderId));
            orderRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.RootElement.GetProperty("access_token").GetString());
            var orderResponse = await client.SendAsync(orderRequest);
            var response = new PayPalOrderResponse { StatusCode = orderResponse.StatusCode };
            // On a failed order read only StatusCode is set and Result stays unassigned, so
            // callers must check the status before reading Result.
            if (!orderResponse.IsSuccessStatusCode)
            {
                return response;
            }

            using var order = JsonDocument.Parse(await orderResponse.Content.ReadAsStringAsync());
            response.Result = new PayPalOrder
            {
                Id = order.RootElement.GetProperty("id").GetString(),
                Status = order.RootElement.GetProperty("status").GetString(),
                GrossAmount = GetCapturedAmount(order.RootElement)
            };
            return response;
        }

        /// <summary>
        /// Returns null when the order has no purchase_units or when no capture is COMPLETED;
        /// otherwise it returns the sum of all completed captures across the units.
        /// </summary>
        private static PayPalMoney GetCapturedAmount(JsonElement order)
        {
            PayPalMoney captured = null;
            if (!order.TryGetProperty("purchase_units", out var units))
            {
                return null;
            }

            foreach (var unit in units.EnumerateArray())
            {
                // Units lacking payments or captures are skipped rather than treated as errors.
                if (!unit.TryGetProperty("payments", out var payments) || !payments.TryGetProperty("captures", out var captures))
                {
                    continue;
                }

                foreach (var capture in captures.EnumerateArray())
                {
                    // Exact, case-sensitive match; any other status adds nothing.
                    if (capture.GetProperty("status").GetString() != "COMPLETED")
                    {
                        continue;
                    }

                    var amount = capture.GetProperty("amount");
                    // Invariant parsing reads "12.50" the same way under any server culture.
                    var value = decimal.Parse(amount.GetProperty("value").GetString(), CultureInfo.InvariantCulture);
                    // The running total is kept as a string, so each step re-parses it: captures
                    // of 10.00 and then 5.50 give "10.00", then "15.50".
                    captured = new PayPalMoney
                    {
                        CurrencyCode = amount.GetProperty("currency_code").GetString(),
                        MonetaryValue = (value + (captured == null ? 0 : decimal.Parse(captured.MonetaryValue, CultureInfo.InvariantCulture))).ToString(CultureInfo.InvariantCulture)
                    };
                }
            }

            return captured;
        }
    }
}
