/*
 * Receives an uploaded file for an import configuration and buffers all of it in memory. It then
 * hands the bytes, the file name, and the session's tenant and user ids to the import job
 * launcher, which queues the import. The action returns once the import is queued, not when it has
 * run.
 */
using System.IO;
using System.Threading.Tasks;
using Abp.AspNetCore.Mvc.Authorization;
using Abp.AspNetCore.Mvc.Controllers;
using Abp.Runtime.Session;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Data.Capture;

namespace Peltafen.Compliance.Web.Controllers
{
    /// <summary>
    /// The file import: a text file posted for a plain-text import configuration is staged and its import queued.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [AbpMvcAuthorize("Data.Capture.Import")]
    public class DataCaptureController : AbpController
    {
        private readonly ImportServiceJobLauncher _importServiceJobLauncher;

        public DataCaptureController(ImportServiceJobLauncher importServiceJobLauncher)
        {
            _importServiceJobLauncher = importServiceJobLauncher;
        }

        [HttpPost]
        public async Task ImportFile(long importConfigurationId, IFormFile file)
        {
            using var stream = new MemoryStream();
            await file.CopyToAsync(stream);
            // ABP's GetTenantId and GetUserId throw when the session has no value, so a call
            // without a tenant or without a user fails before anything is queued.
            await _importServiceJobLauncher.EnqueueImportProcess(AbpSession.GetTenantId(), AbpSession.GetUserId(), importConfigurationId, file.FileName, stream.ToArray());
        }
    }
}
