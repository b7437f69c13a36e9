/*
 * Runs the built web host as a child process on a free loopback port, against its own database
 * cloned by TestDatabase. The tests drive it over HTTP with bearer tokens from the login endpoint
 * and unwrap the "result" property of each JSON reply. They check the results either in the
 * replies or directly in the host's database. xUnit shares one fixture, and so one host and one
 * database, across all tests in the class, so data written by one test is visible to the others.
 * Dispose kills the host and then drops the database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Abp.Json;
using Abp.Notifications;
using Microsoft.Extensions.Configuration;
using Peltafen.Compliance.HttpErrorHandler;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Notifications.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Web
{
    /// <summary>
    /// Starts the built web host on a free port over its own copy of the seeded database.
    /// </summary>
    public class WebHostFixture : IDisposable
    {
        private readonly Process _process;

        public WebHostFixture()
        {
            ConnectionString = TestDatabase.Create();
            // Single throws unless the seeded database holds exactly one tenant with the default
            // name; that id is later sent as the tenant header.
            DefaultTenantId = TestDatabase.UsingDbContext(ConnectionString, context => context.Tenants.Single(t => t.TenancyName == Tenant.DefaultTenantName).Id);

            // Binding to port 0 lets the OS pick a free port, and the listener is stopped so the
            // host can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var startInfo = new ProcessStartInfo("dotnet", $"Peltafen.Compliance.Web.Host.dll --urls http://127.0.0.1:{port}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The double underscore maps to ConnectionStrings:Default in .NET configuration, so
            // the host uses this test's database.
            startInfo.Environment["ConnectionStrings__Default"] = ConnectionString;
            _process = Process.Start(startInfo);
            // Output and error are read asynchronously so the child never blocks on a full pipe.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            var deadline = DateTime.UtcNow.AddSeconds(60);
            // Any HTTP response, even an error status, means the host is listening. Connection
            // failures are retried every 250 ms until 60 s pass or the process exits, after which
            // the exception propagates and the fixture fails.
            while (true)
            {
                try
                {
                    Client.GetAsync("").GetAwaiter().GetResult();
                    break;
                }
                catch (HttpRequestException) when (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    Thread.Sleep(250);
                }
            }
        }

        public HttpClient Client { get; }

        public string ConnectionString { get; }

        public int DefaultTenantId { get; }

        public void Dispose()
        {
            // Kills the whole process tree and waits, so the host's connections are gone before
            // the drop.
            _process.Kill(true);
            _process.WaitForExit();
            TestDatabase.Drop(ConnectionString);
        }
    }

    public class WebHostTests : IClassFixture<WebHostFixture>
    {
        private readonly WebHostFixture _host;

        public WebHostTests(WebHostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Returns the whole JSON root so callers can read either "result" on success or "error" on
        /// failure. With a null tenant id no header is sent and the login is made as the host
        /// admin.
        /// </summary>
        private async Task<JsonElement> PostLoginAsync(int? tenantId, string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/TokenAuth/Authenticate")
            {
                Content = JsonContent.Create(new { userNameOrEmailAddress = "admin", password })
            };
            if (tenantId.HasValue)
            {
                request.Headers.Add("Abp.TenantId", tenantId.ToString());
            }

            var response = await _host.Client.SendAsync(request);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        private async Task<JsonElement> GetLoginInformationsAsync(string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/services/app/Session/GetCurrentLoginInformations");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await _host.Client.SendAsync(request);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result");
        }

        [Fact]
        public async Task Host_and_tenant_admins_log_in_and_read_their_login_informations()
        {
            var hostToken = (await PostLoginAsync(null, TestDatabase.AdminPassword)).GetProperty("result").GetProperty("accessToken").GetString();
            var tenantToken = (await PostLoginAsync(_host.DefaultTenantId, TestDatabase.AdminPassword)).GetProperty("result").GetProperty("accessToken").GetString();

            var host = await GetLoginInformationsAsync(hostToken);
            var tenant = await GetLoginInformationsAsync(tenantToken);

            Assert.Equal("admin", host.GetProperty("user").GetProperty("userName").GetString());
            // A host login carries no tenant, and the tenant admin is a different user row with
            // the same user name.
            Assert.Equal(JsonValueKind.Null, host.GetProperty("tenant").ValueKind);
            Assert.Equal("Default", tenant.GetProperty("tenant").GetProperty("tenancyName").GetString());
            Assert.NotEqual(host.GetProperty("user").GetProperty("id").GetInt64(), tenant.GetProperty("user").GetProperty("id").GetInt64());
        }

        [Fact]
        public async Task Files_go_through_the_host_upload_download_and_user_import()
        {
            var token = (await PostLoginAsync(_host.DefaultTenantId, TestDatabase.AdminPassword)).GetProperty("result").GetProperty("accessToken").GetString();
            // Sends an authorized request and returns the "result" object; an error reply makes
            // GetProperty throw.
            async Task<JsonElement> SendAsync(HttpMethod method, string url, HttpContent content = null)
            {
                var request = new HttpRequestMessage(method, url) { Content = content };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await _host.Client.SendAsync(request);
                return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result");
            }

            // Three known bytes are uploaded as a temporary file, and the returned file token is
            // then set as the profile picture.
            var upload = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 9, 8, 7 }), "file", "me.png" } };
            var uploaded = await SendAsync(HttpMethod.Post, "api/File/UploadTempFile", upload);
            await SendAsync(HttpMethod.Put, "api/services/app/Profile/UpdateProfilePicture", JsonContent.Create(new { fileToken = uploaded.GetProperty("fileToken").GetString() }));
            var picture = await SendAsync(HttpMethod.Get, "api/services/app/Profile/GetProfilePicture");

            var example = await SendAsync(HttpMethod.Get, "api/Users/ExportExample");
            // The file type is escaped because a MIME type contains "/", which must not reach the
            // query raw.
            var download = new HttpRequestMessage(HttpMethod.Get, $"api/File/DownloadTempFile?FileToken={example.GetProperty("fileToken")}&FileName=UsersExampleList.xlsx&FileType={Uri.EscapeDataString(example.GetProperty("fileType").GetString())}");
            download.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var sheet = await (await _host.Client.SendAsync(download)).Content.ReadAsByteArrayAsync();
            await SendAsync(HttpMethod.Post, "api/Users/ImportFromExcel", new MultipartFormDataContent { { new ByteArrayContent(sheet), "file", "users.xlsx" } });

            // Downloads without a file type and expects the original bytes unchanged.
            var untyped = new HttpRequestMessage(HttpMethod.Get, $"api/File/DownloadTempFile?FileToken={uploaded.GetProperty("fileToken")}&FileName=me.png");
            untyped.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            Assert.Equal(new byte[] { 9, 8, 7 }, await (await _host.Client.SendAsync(untyped)).Content.ReadAsByteArrayAsync());

            // The picture comes back as Base64 of the uploaded bytes: 9, 8, 7 encode to "CQgH".
            Assert.Equal(Convert.ToBase64String(new byte[] { 9, 8, 7 }), picture.GetProperty("profilePicture").GetString());
            // An xlsx file is a ZIP container, so a real workbook starts with "PK".
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(sheet, 0, 2));
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Polls every 500 ms for up to 30 s, because the imported rows may appear only after
            // the import request has returned.
            while (!TestDatabase.UsingDbContext(_host.ConnectionString, context => context.Users.Any(u => u.UserName == "user_pepper")) && DateTime.UtcNow < deadline)
            {
                await Task.Delay(500);
            }

            Assert.True(TestDatabase.UsingDbContext(_host.ConnectionString, context => context.Users.Any(u => u.UserName == "user_sweet" && u.TenantId == _host.DefaultTenantId)));
        }

        [Fact]
        public async Task The_internal_notification_client_posts_worker_notifications_to_the_host()
        {
            // Points NotificationConfiguration:BaseUrl in the static startup configuration at the
            // spawned host. This changes process-wide state for every test in this process.
            Compliance.Configuration.Startup._appConfiguration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["NotificationConfiguration:BaseUrl"] = _host.Client.BaseAddress.ToString() })
                .Build();
            var adminId = TestDatabase.UsingDbContext(_host.ConnectionString, context => context.Users.Single(u => u.TenantId == _host.DefaultTenantId).Id);
            var client = new InternalNotificationClient();

            await client.SendNotificationAsync(new WorkerNotificationData { User = adminId.ToString(), Subject = "Import", Message = "Done" });
            // A user id with no row is expected to fail with status 404, surfaced as
            // FailedWebRequestException.
            var unknown = await Assert.ThrowsAsync<FailedWebRequestException>(() => client.SendNotificationAsync(new WorkerNotificationData { User = "999999" }));

            Assert.Equal(404, unknown.StatusCode);
            // Exactly one notification is expected for the admin, the one from the successful
            // send.
            Assert.Equal(1, TestDatabase.UsingDbContext(_host.ConnectionString, context => context.UserNotifications.Count(n => n.UserId == adminId)));
        }

        [Fact]
        public async Task A_notification_answers_its_senders_and_files_as_written()
        {
            var adminId = TestDatabase.UsingDbContext(_host.ConnectionString, context => context.Users.Single(u => u.TenantId == _host.DefaultTenantId).Id);
            // The indexer sets named properties on the message data: a sender list and a file list
            // carrying a token.
            var data = new MessageNotificationData("New document") { ["from"] = new[] { "1@2" }, ["files"] = new[] { new { fileName = "a.pdf", fileType = "application/pdf", fileToken = "t1" } } };
            TestDatabase.UsingDbContext(_host.ConnectionString, context =>
            {
                // Writes the tenant notification and its user link straight into the database.
                // DataTypeName stores the assembly-qualified type so the data can be deserialized
                // as MessageNotificationData.
                var notification = context.TenantNotifications.Add(new TenantNotificationInfo { Id = Guid.NewGuid(), TenantId = _host.DefaultTenantId, NotificationName = AppNotificationNames.Reader, Data = data.ToJsonString(), DataTypeName = data.GetType().AssemblyQualifiedName }).Entity;
                context.UserNotifications.Add(new UserNotificationInfo(Guid.NewGuid()) { TenantId = _host.DefaultTenantId, UserId = adminId, TenantNotificationId = notification.Id });
                return context.SaveChanges();
            });
            var request = new HttpRequestMessage(HttpMethod.Get, "api/services/app/Notification/GetUserNotifications");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (await PostLoginAsync(_host.DefaultTenantId, TestDatabase.AdminPassword)).GetProperty("result").GetProperty("accessToken").GetString());

            // Reads the first returned notification, which here is the one inserted above.
            var properties = JsonDocument.Parse(await (await _host.Client.SendAsync(request)).Content.ReadAsStringAsync()).RootElement
                .GetProperty("result").GetProperty("items")[0].GetProperty("notification").GetProperty("data").GetProperty("properties");

            Assert.Equal("1@2", properties.GetProperty("from")[0].GetString());
            Assert.Equal("t1", properties.GetProperty("files")[0].GetProperty("fileToken").GetString());
        }

        [Fact]
        public async Task A_matrix_reads_back_its_typed_concepts_and_a_file_answer_carries_no_content()
        {
            var token = (await PostLoginAsync(_host.DefaultTenantId, TestDatabase.AdminPassword)).GetProperty("result").GetProperty("accessToken").GetString();
            async Task<JsonElement> SendAsync(HttpMethod method, string url, object body = null)
            {
                var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return JsonDocument.Parse(await (await _host.Client.SendAsync(request)).Content.ReadAsStringAsync()).RootElement.GetProperty("result");
            }

            // Creates a matrix with one concept of each kind; each kind carries its own field,
            // column or function.
            await SendAsync(HttpMethod.Post, "api/services/app/RiskMatrix/CreateOrUpdateMatrix", new
            {
                name = "Web",
                targetEntity = "Person",
                concepts = new object[] { new { type = "DataSetColumn", name = "Nacionalidad", dataSet = "Person", column = "Nationality" }, new { type = "Function", name = "Edad", function = "age" } }
            });
            // The matrix id is read from the database by its name.
            var id = TestDatabase.UsingDbContext(_host.ConnectionString, context => context.MatrixConfigurations.Single(m => m.Name == "Web").Id);
            var concepts = (await SendAsync(HttpMethod.Get, $"api/services/app/RiskMatrix/GetMatrixForEdit?Id={id}")).GetProperty("concepts").EnumerateArray().ToList();
            var export = await SendAsync(HttpMethod.Get, "api/services/app/AuditLog/GetAuditLogsToExcel");

            // Concepts must come back in order with their types kept, each exposing its own field:
            // column for the data-set concept, function for the function concept.
            Assert.Equal(new[] { ("DataSetColumn", "Nationality"), ("Function", "age") }, concepts.Select(c => (c.GetProperty("type").GetString(), c.TryGetProperty("column", out var column) ? column.GetString() : c.GetProperty("function").GetString())));
            // The export result must not include a fileContent property.
            Assert.False(export.TryGetProperty("fileContent", out _));
        }

        [Fact]
        public async Task A_wrong_password_is_refused_with_the_login_failure_message()
        {
            // A wrong password yields an error object instead of a result, holding both a summary
            // message and details.
            var error = (await PostLoginAsync(_host.DefaultTenantId, "wrong")).GetProperty("error");

            Assert.Equal("Login failed!", error.GetProperty("message").GetString());
            Assert.Equal("Invalid user name or password", error.GetProperty("details").GetString());
        }
    }
}
