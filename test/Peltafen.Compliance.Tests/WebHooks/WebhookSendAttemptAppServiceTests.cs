/*
 * Tests the webhook send-attempt service end to end. Each test publishes a webhook, runs the
 * queued sender job by hand, and checks the stored event and attempts against what a local HTTP
 * receiver got. The constructor starts that receiver on a free loopback port, registers the
 * webhook definition and one tenant subscription with a header, and reads back the subscription's
 * id and secret. RunEnqueuedSenderJobAsync needs a job to be waiting, so a test must publish or
 * resend before calling it. Dispose closes the receiver, which ends its loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Webhooks;
using Abp.Webhooks.BackgroundWorker;
using Newtonsoft.Json;
using Peltafen.Compliance.Webhooks.Dto;
using Peltafen.Compliance.WebHooks;
using Xunit;

namespace Peltafen.Compliance.Tests.WebHooks
{
    public class WebhookSendAttemptAppServiceTests : ComplianceTestBase
    {
        /// <summary>
        /// The same name is used for the definition, the subscription's webhook list and each
        /// publish; all three must match for the subscription to get the event.
        /// </summary>
        private const string WebhookName = "App.TestWebhook";

        private readonly WebhookSendAttemptAppService _attemptAppService;
        private readonly HttpListener _receiver = new();
        /// <summary>
        /// One entry per request the receiver got: the X-Source header value, a space, then the
        /// body. The tests count the entries and check the prefix.
        /// </summary>
        private readonly List<string> _received = new();
        /// <summary>
        /// Read from the database after the subscription is saved, because the manager assigns the
        /// id and the secret. The Resend test compares the job arguments against them.
        /// </summary>
        private readonly Guid _subscriptionId;
        private readonly string _secret;

        /// <summary>
        /// A tenant subscription to a receiver on this machine that answers "ok" to each post.
        /// </summary>
        public WebhookSendAttemptAppServiceTests()
        {
            _attemptAppService = Resolve<WebhookSendAttemptAppService>();
            // Port 0 lets the operating system pick a free port. The TCP listener is stopped at
            // once so that HttpListener can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var uri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/hook/";
            listener.Stop();
            _receiver.Prefixes.Add(uri);
            _receiver.Start();
            // Serves requests on a background task that is not awaited. Once Dispose closes the
            // listener, the pending GetContextAsync fails and the task ends.
            Task.Run(async () =>
            {
                while (_receiver.IsListening)
                {
                    var context = await _receiver.GetContextAsync();
                    // The request is recorded before the response is written. So by the time the
                    // sender job has its "ok" answer, _received already holds the entry.
                    _received.Add(context.Request.Headers["X-Source"] + " " + new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    // The "ok" body is what the sender stores as the attempt's Response, and the
                    // first test checks it.
                    await context.Response.OutputStream.WriteAsync("ok"u8.ToArray());
                    context.Response.Close();
                }
            });

            // Registered before the subscription is saved and before anything is published, so the
            // name is known in both places.
            Resolve<IWebhookDefinitionManager>().Add(new WebhookDefinition(WebhookName));
            var subscription = new WebhookSubscription { TenantId = AbpSession.TenantId, WebhookUri = uri, Webhooks = new List<string> { WebhookName }, Headers = new Dictionary<string, string> { ["X-Source"] = "compliance" } };
            // Blocks on the task because a constructor cannot await.
            Resolve<IWebhookSubscriptionManager>().AddOrUpdateSubscriptionAsync(subscription).GetAwaiter().GetResult();
            (_subscriptionId, _secret) = UsingDbContext(context => context.WebhookSubscriptions.Select(s => new { s.Id, s.Secret }).Single()) is var s ? (s.Id, s.Secret) : default;
        }

        /// <summary>
        /// Takes the one waiting WebhookSenderJob from the job store, deletes it, and runs it
        /// in-process with its deserialized arguments, then returns those arguments. Single throws
        /// if no such job, or more than one, is waiting.
        /// </summary>
        private async Task<WebhookSenderArgs> RunEnqueuedSenderJobAsync()
        {
            var store = Resolve<IBackgroundJobStore>();
            // JobType holds the assembly-qualified type name, so matching on the full name
            // followed by a comma leaves out other types whose names only start the same way.
            var job = (await store.GetWaitingJobsAsync(100)).Single(j => j.JobType.StartsWith(typeof(WebhookSenderJob).FullName + ","));
            // Deleting the job before running it means a later call sees only jobs enqueued
            // afterwards. The Resend test relies on this for its second run.
            await store.DeleteAsync(job);
            var args = JsonConvert.DeserializeObject<WebhookSenderArgs>(job.JobArgs);
            await Resolve<WebhookSenderJob>().ExecuteAsync(args);
            return args;
        }

        [Fact]
        public async Task A_published_webhook_is_stored_sent_by_the_job_and_its_attempt_listed_by_subscription_and_event()
        {
            await Resolve<IWebhookPublisher>().PublishAsync(WebhookName, new { PersonId = 7 });
            await RunEnqueuedSenderJobAsync();

            // The event id is read straight from the database, then passed to the event service in
            // its string form.
            var webhookEvent = await Resolve<IWebhookEventAppService>().Get(UsingDbContext(context => context.WebhookEvents.Single().Id).ToString());
            var attempts = await _attemptAppService.GetAllSendAttempts(new GetAllSendAttemptsInput { SubscriptionId = _subscriptionId.ToString(), MaxResultCount = 10 });
            var ofEvent = await _attemptAppService.GetAllSendAttemptsOfWebhookEvent(new GetAllSendAttemptsOfWebhookEventInput { WebhookEventId = webhookEvent.Id });

            // The anonymous object { PersonId = 7 } is stored serialized as {"PersonId":7}.
            Assert.Equal((WebhookName, "{\"PersonId\":7}"), (webhookEvent.WebhookName, webhookEvent.Data));
            var attempt = Assert.Single(attempts.Items);
            // The attempt's Response "ok" and status 200 come from the local receiver.
            Assert.Equal((1, webhookEvent.Id, WebhookName, "ok", HttpStatusCode.OK), (attempts.TotalCount, attempt.WebhookEventId, attempt.WebhookName, attempt.Response, attempt.ResponseStatusCode));
            Assert.Equal((attempt.Id, _subscriptionId), (Assert.Single(ofEvent.Items).Id, ofEvent.Items[0].WebhookSubscriptionId));
            // "compliance" is the subscription's X-Source header as the receiver saw it, followed
            // by the JSON body.
            Assert.StartsWith("compliance {", Assert.Single(_received));
        }

        [Fact]
        public async Task Resend_runs_the_sender_job_again_for_the_attempts_subscription_and_headers()
        {
            await Resolve<IWebhookPublisher>().PublishAsync(WebhookName, new { PersonId = 7 });
            await RunEnqueuedSenderJobAsync();
            var firstAttempt = UsingDbContext(context => context.WebhookSendAttempts.Single());

            // Resend enqueues a new sender job for the stored attempt's event and subscription;
            // nothing is sent until that job runs.
            await _attemptAppService.Resend(firstAttempt.Id.ToString());
            var args = await RunEnqueuedSenderJobAsync();

            // The resend's arguments are rebuilt from the stored subscription, so they carry the
            // same id, secret and headers as the first send.
            Assert.Equal((_subscriptionId, _secret, "compliance"), (args.WebhookSubscriptionId, args.Secret, args.Headers["X-Source"]));
            // Two attempts for the same subscription and event: the original send and the resend.
            Assert.Equal(2, UsingDbContext(context => context.WebhookSendAttempts.Count(a => a.WebhookSubscriptionId == _subscriptionId && a.WebhookEventId == firstAttempt.WebhookEventId)));
            Assert.Equal(2, _received.Count);
        }

        public override void Dispose()
        {
            // The receiver is closed before the base cleanup, which stops its loop and frees the
            // port.
            _receiver.Close();
            base.Dispose();
        }
    }
}
