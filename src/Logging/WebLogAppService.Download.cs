using System.IO;
using System.IO.Compression;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Logging
{
    public partial class WebLogAppService
    {
        private readonly IAppFolders _appFolders;
        private readonly ITempFileCacheManager _tempFileCacheManager;

        /// <summary>
        /// Zips the file, which the logger may still hold open, and keeps the zip in the temp file cache
        /// for the host's download.
        /// </summary>
        private FileDto WrapFileContent(string filePath, string fileName)
        {
            var file = new FileDto(Path.ChangeExtension(fileName, ".zip"), "application/zip");
            using (var zipStream = new MemoryStream())
            {
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
                using (var entryStream = archive.CreateEntry(fileName).Open())
                using (var logStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    logStream.CopyTo(entryStream);
                }

                _tempFileCacheManager.SetFile(file.FileToken, zipStream.ToArray());
            }

            return file;
        }
    }
}
