/*
 * Moves files between HTTP and the temp file cache. An upload is stored under the token of a new
 * FileDto, and that FileDto is returned to the caller. A download looks up the bytes by the token
 * given in the query and returns them with the given type and name.
 */
using System.IO;
using Abp.AspNetCore.Mvc.Authorization;
using Abp.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Web.Controllers
{
    /// <summary>
    /// Hands out the files the services put into the temp file cache, and takes files into it.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [AbpMvcAuthorize]
    public class FileController : AbpController
    {
        private readonly ITempFileCacheManager _tempFileCacheManager;

        public FileController(ITempFileCacheManager tempFileCacheManager)
        {
            _tempFileCacheManager = tempFileCacheManager;
        }

        [HttpGet]
        public ActionResult DownloadTempFile(FileDto file)
        {
            var content = _tempFileCacheManager.GetFile(file.FileToken);
            // An unknown token, or one whose entry is gone from the cache, answers 404.
            if (content == null)
            {
                return NotFound();
            }

            // With no file type given, the content is sent as application/octet-stream. The file
            // name from the request becomes the download name.
            return File(content, file.FileType ?? "application/octet-stream", file.FileName);
        }

        [HttpPost]
        public FileDto UploadTempFile(IFormFile file)
        {
            // The FileDto supplies the token under which the bytes are cached; the caller needs it
            // for a later download.
            var uploaded = new FileDto(file.FileName, file.ContentType);
            using var stream = new MemoryStream();
            file.CopyTo(stream);
            _tempFileCacheManager.SetFile(uploaded.FileToken, stream.ToArray());
            return uploaded;
        }
    }
}
