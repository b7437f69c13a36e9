/*
 * Posts a worker notification as JSON to the internal notifications endpoint of the service whose
 * base address comes from configuration. This is how notifications are raised from outside that
 * service's process. A non-success response becomes a FailedWebRequestException that carries the
 * status code and body, and a failure to reach the server becomes a ServiceRequestException.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.HttpErrorHandler;
using Peltafen.Compliance.Notifications.Dto;

namespace Peltafen.Compliance.Notifications
{
    public class InternalNotificationClient
    {
        /// <summary>
        /// Read from the static configuration on every access; a missing or malformed value makes
        /// the Uri constructor throw.
        /// </summary>
        public Uri BaseUri => new Uri(Startup._appConfiguration.GetValue<string>("NotificationConfiguration:BaseUrl"));

        public async Task SendNotificationAsync(
            WorkerNotificationData notification,
            CancellationToken cancellationToken = default(CancellationToken)
            )
        {
            try
            {
                using var client = new HttpClient();
                var result = await client.PostAsync(
                    $"{BaseUri}{ComplianceConsts.InternalApiPath}{ComplianceConsts.NotificationsPath}{ComplianceConsts.ApiVersion}/SendWorkerNotifications",
                    new StringContent(
                        JsonConvert.SerializeObject(notification),
                        Encoding.UTF8,
                        "application/json")
                    );

                if (result.IsSuccessStatusCode)
                    return;

                var response = await result.Content.ReadAsStringAsync();

                // The body is kept so the caller sees the server's own error text, such as the
                // JSON error that the internal endpoint returns.
                throw new FailedWebRequestException((int)result.StatusCode, response);
            }
            catch (Exception ex) when (ex.InnerException is System.Net.Http.HttpRequestException
            && ex.InnerException.Message.StartsWith("An error occurred while sending the request"))
            {
                throw new ServiceRequestException(ex.InnerException);
            }
        }
    }
}
