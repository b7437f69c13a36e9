/*
 * Receives a PUT with a JSON body, finds the stored import configuration named by the body's
 * ConfigurationId, and runs that configuration's import against its repository for the session's
 * tenant. The body is read once as a UTF-8 string; that same text is parsed to find the ID and
 * then handed whole to the configuration's ImportAsync. A missing ID, one that is not a GUID, and
 * an ID with no stored configuration all end in the same user-facing import failure message, while
 * JSON that cannot be parsed at all throws from the parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Events.Bus.Handlers;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Abp.UI;
using Abp.Web.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Authorization.Roles;
using Abp.Runtime.Caching;
using Peltafen.Compliance.Caching;
using Peltafen.Compliance.Timing;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.Query;
using System.IO;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using System.Text;
using Peltafen.Compliance.Errors;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace Peltafen.Compliance.Data.Capture
{
    [DontWrapResult]
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/data/capture/v1")]
    [Produces("application/json")]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class DataCaptureApiV1ApplicationService : ComplianceAppServiceBase
    {
        private readonly IRepository<ImportConfigurationApi, long> _importConfigurationApiRepository;
        public DataCaptureApiV1ApplicationService(
            IRepository<ImportConfigurationApi, long> importConfigurationApiRepository)
        {
            _importConfigurationApiRepository = importConfigurationApiRepository;
        }

        public Abp.Events.Bus.IEventBus EventBus { get; set; }

        #region Import Methods

        /// <summary>
        /// ***<see cref="ImportConfigurationApiArrayData"/>
        /// </summary>
        [HttpPut("import")]
        [AbpAuthorize("Data.Capture.Import")]
        public async Task<IActionResult> ImportAsync()
        {
            // The body is read once into a string so it can be parsed here for the ID and then
            // passed unchanged to the import.
            string json = await getRequestDataAsync(HttpContextAccessor.HttpContext.Request, Encoding.UTF8);
            var data = System.Text.Json.JsonDocument.Parse(json);
            Guid configId;

            // TryGetProperty matches the name case-sensitively, so the body needs a top-level
            // "ConfigurationId"; TryGetGuid throws instead of returning false when that value is
            // not a JSON string.
            if (!data.RootElement.TryGetProperty(nameof(ImportConfigurationApiArrayData.ConfigurationId), out System.Text.Json.JsonElement configIdElement) || !configIdElement.TryGetGuid(out configId))
                throw new UserFriendlyException(Texts.FileManager.ImportFailedMessage);

            // If several rows share the configuration ID, whichever the query returns first is
            // used.
            ImportConfigurationApi configurationApi = await _importConfigurationApiRepository.FirstOrDefaultAsync(x => x.ConfigurationID == configId);

            if (configurationApi == null)
                throw new UserFriendlyException(Texts.FileManager.ImportFailedMessage);

            Repository repository = new RepositoryContext().Fetch(configurationApi.RepositoryID);
            // The stored Configuration text is JSON deserialized with default System.Text.Json
            // options, so property names must match case-sensitively.
            ApiImportConfiguration configuration = System.Text.Json.JsonSerializer.Deserialize<ApiImportConfiguration>(configurationApi.Configuration);

            // The import runs for the current session's tenant with the injected event bus.
            await configuration.ImportAsync(repository, json, AbpSession.TenantId, EventBus);

            // DontWrapResult on the class keeps ABP from wrapping this body, so clients get
            // exactly {"status":"ok"}.
            return new OkObjectResult(new { status = "ok" });
        }

        private async Task<string> getRequestDataAsync(HttpRequest request, Encoding encoding)
        {
            // Disposing the reader also disposes the request body stream.
            using (var reader = new StreamReader(request.Body, encoding))
                return await reader.ReadToEndAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
