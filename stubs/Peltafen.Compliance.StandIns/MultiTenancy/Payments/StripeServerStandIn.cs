// Stand-in for Stripe's API server (checkout sessions and plans), which these machines can't reach: Stripe.net sends its
// requests here, through its pluggable HTTP client. It answers from each request and keeps what it made in memory. Every
// checkout session it makes stays unpaid: only a test's own call to MarkSessionPaid can change that; no request can.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Stripe;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class StripeServerStandIn : IHttpClient
    {
        private readonly ConcurrentDictionary<string, JsonObject> _sessions = new ConcurrentDictionary<string, JsonObject>();
        private readonly ConcurrentDictionary<string, JsonObject> _plans = new ConcurrentDictionary<string, JsonObject>();

        public async Task<StripeResponse> MakeRequestAsync(StripeRequest request, CancellationToken cancellationToken = default)
        {
            var path = request.Uri.AbsolutePath.TrimEnd('/');
            var form = request.Content == null ? new Dictionary<string, string>() : ParseForm(await request.Content.ReadAsStringAsync(cancellationToken));

            if (request.Method == HttpMethod.Post && path == "/v1/checkout/sessions")
            {
                return Answer(CreateSession(form));
            }

            if (request.Method == HttpMethod.Get && path.StartsWith("/v1/checkout/sessions/"))
            {
                return Find(_sessions, path.Substring("/v1/checkout/sessions/".Length), "checkout.session");
            }

            if (request.Method == HttpMethod.Post && path == "/v1/plans")
            {
                return Answer(CreatePlan(form));
            }

            if (request.Method == HttpMethod.Get && path.StartsWith("/v1/plans/"))
            {
                return Find(_plans, path.Substring("/v1/plans/".Length), "plan");
            }

            return Error(HttpStatusCode.NotFound, "Unrecognized request URL (" + request.Method + ": " + path + ").", null);
        }

        public Task<StripeStreamedResponse> MakeStreamingRequestAsync(StripeRequest request, CancellationToken cancellationToken = default)
        {
            // Stripe.net's own HTTP client serves streamed requests; this one throws on every
            // call.
            throw new NotSupportedException("The Stripe stand-in answers no streamed requests.");
        }

        /// <summary>
        /// For tests only: the buyer has paid the session.
        /// </summary>
        public void MarkSessionPaid(string sessionId)
        {
            var session = _sessions[sessionId];
            session["payment_status"] = "paid";
            session["status"] = "complete";
            session["payment_intent"] = "pi_" + Guid.NewGuid().ToString("N");
            if ((string)session["mode"] == "subscription")
            {
                session["subscription"] = "sub_" + Guid.NewGuid().ToString("N");
            }
        }

        private JsonObject CreateSession(Dictionary<string, string> form)
        {
            var id = "cs_test_" + Guid.NewGuid().ToString("N");
            var metadata = new JsonObject();
            foreach (var pair in form.Where(p => p.Key.StartsWith("metadata[")))
            {
                metadata[pair.Key.Substring("metadata[".Length).TrimEnd(']')] = pair.Value;
            }

            var amount = 0L;
            for (var i = 0; form.ContainsKey($"line_items[{i}][quantity]"); i++)
            {
                // A non-numeric amount or quantity makes long.Parse throw here, where Stripe
                // answers 400 with an error body, and an unknown price id adds 0 where Stripe
                // rejects it.
                var unitAmount = form.GetValueOrDefault($"line_items[{i}][price_data][unit_amount]")
                                 ?? (string)_plans.GetValueOrDefault(form.GetValueOrDefault($"line_items[{i}][price]") ?? "")?["amount"]?.ToString();
                amount += long.Parse(unitAmount ?? "0") * long.Parse(form[$"line_items[{i}][quantity]"]);
            }

            // Only these fields are set: the session has no url for the hosted page, and a missing
            // mode is accepted, where Stripe rejects the request.
            var session = new JsonObject
            {
                ["id"] = id,
                ["object"] = "checkout.session",
                ["mode"] = form.GetValueOrDefault("mode"),
                ["status"] = "open",
                ["payment_status"] = "unpaid",
                ["amount_total"] = amount,
                ["currency"] = form.GetValueOrDefault("line_items[0][price_data][currency]"),
                ["success_url"] = form.GetValueOrDefault("success_url"),
                ["cancel_url"] = form.GetValueOrDefault("cancel_url"),
                ["metadata"] = metadata,
                ["payment_intent"] = null,
                ["subscription"] = null
            };
            _sessions[id] = session;
            return session;
        }

        private JsonObject CreatePlan(Dictionary<string, string> form)
        {
            var plan = new JsonObject
            {
                ["id"] = form.GetValueOrDefault("id") ?? "plan_" + Guid.NewGuid().ToString("N"),
                ["object"] = "plan",
                ["active"] = true,
                ["amount"] = long.Parse(form.GetValueOrDefault("amount") ?? "0"),
                ["currency"] = form.GetValueOrDefault("currency"),
                ["interval"] = form.GetValueOrDefault("interval"),
                ["interval_count"] = long.Parse(form.GetValueOrDefault("interval_count") ?? "1"),
                ["product"] = "prod_" + Guid.NewGuid().ToString("N")
            };
            // A plan id already stored is overwritten, where Stripe answers that the plan already
            // exists.
            _plans[(string)plan["id"]] = plan;
            return plan;
        }

        private static StripeResponse Find(ConcurrentDictionary<string, JsonObject> store, string id, string type)
        {
            return store.TryGetValue(Uri.UnescapeDataString(id), out var found)
                ? Answer(found)
                : Error(HttpStatusCode.NotFound, $"No such {type}: '{id}'", "resource_missing");
        }

        private static StripeResponse Answer(JsonObject body)
        {
            // No headers are sent, so responses carry no Request-Id as Stripe's do.
            return new StripeResponse(HttpStatusCode.OK, new HttpResponseMessage().Headers, body.ToJsonString());
        }

        private static StripeResponse Error(HttpStatusCode statusCode, string message, string code)
        {
            var body = new JsonObject { ["error"] = new JsonObject { ["type"] = "invalid_request_error", ["code"] = code, ["message"] = message } };
            return new StripeResponse(statusCode, new HttpResponseMessage().Headers, body.ToJsonString());
        }

        private static Dictionary<string, string> ParseForm(string content)
        {
            return content.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
        }
    }
}
