// Stand-in for PayPal's REST API server (access tokens and orders), which these machines can't reach: the PayPal client
// sends its requests here. Any order it is asked for is answered as created and not paid, nothing captured; only a test's
// own call to CaptureOrder can make one paid; no request can.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class PayPalServerStandIn : HttpMessageHandler
    {
        private readonly ConcurrentDictionary<string, JsonObject> _capturedOrders = new ConcurrentDictionary<string, JsonObject>();

        /// <summary>
        /// For tests only: the buyer has paid the order this amount, and PayPal has captured it.
        /// </summary>
        public void CaptureOrder(string orderId, string value, string currencyCode)
        {
            var amount = new JsonObject { ["currency_code"] = currencyCode, ["value"] = value };
            _capturedOrders[orderId] = new JsonObject
            {
                ["id"] = orderId,
                ["status"] = "COMPLETED",
                ["purchase_units"] = new JsonArray(new JsonObject
                {
                    ["amount"] = amount.DeepClone(),
                    ["payments"] = new JsonObject
                    {
                        ["captures"] = new JsonArray(new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["status"] = "COMPLETED", ["amount"] = amount })
                    }
                })
            };
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri.AbsolutePath.TrimEnd('/');
            if (request.Method == HttpMethod.Post && path == "/v1/oauth2/token")
            {
                return Answer(HttpStatusCode.OK, new JsonObject
                {
                    ["access_token"] = "A21-stand-in-" + Guid.NewGuid().ToString("N"),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = 32400
                });
            }

            if (request.Method == HttpMethod.Get && path.StartsWith("/v2/checkout/orders/"))
            {
                var orderId = Uri.UnescapeDataString(path.Substring("/v2/checkout/orders/".Length));
                return Answer(HttpStatusCode.OK, _capturedOrders.TryGetValue(orderId, out var order)
                    ? (JsonObject)order.DeepClone()
                    : new JsonObject { ["id"] = orderId, ["status"] = "CREATED", ["purchase_units"] = new JsonArray() });
            }

            return Answer(HttpStatusCode.NotFound, new JsonObject { ["name"] = "RESOURCE_NOT_FOUND", ["message"] = "No such resource: " + path });
        }

        private static Task<HttpResponseMessage> Answer(HttpStatusCode statusCode, JsonObject body)
        {
            return Task.FromResult(new HttpResponseMessage(statusCode)
            {
                Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")
            });
        }
    }
}
