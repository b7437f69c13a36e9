/*
 * Serves the web application's log to host maintenance users. The newest file in the Logs folder
 * under the application base directory is either read for its last 10,000 lines, returned as one
 * string, or wrapped whole as a download. Both public methods pick the file through
 * GetLatestLogFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Dependency;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Logging.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Logging
{
    [AbpAuthorize("Pages.Administration.Host.Maintenance")]
    public partial class WebLogAppService : ComplianceAppServiceBase, IWebLogAppService, IApplicationService, ITransientDependency
    {
        public WebLogAppService(IAppFolders appFolders, ITempFileCacheManager tempFileCacheManager)
        {
            _appFolders = appFolders;
            _tempFileCacheManager = tempFileCacheManager;
        }

        public GetLatestWebLogsOutput GetLatestWebLogs()
        {
            string latestWebLogLines;
            var logFile = GetLatestLogFile();
            // FileShare.ReadWrite lets the file open while the logger still has it open for
            // writing; a stricter share mode could fail with a sharing violation on the live log.
            using (var stream = System.IO.File.Open(logFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using var reader = new StreamReader(stream, Encoding.UTF8);
                const int maxLines = 10000;
                int lineCount = 0;
                var stringBuilder = new StringBuilder();
                var queue = new Queue<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (lineCount < maxLines)
                    {
                        queue.Enqueue(line);
                        lineCount++;
                    }
                    else
                    {
                        queue.Dequeue();
                        queue.Enqueue(line);
                    }
                }

                // ReadLine strips the original line endings, so every line is rejoined with "\n"
                // and the text ends with one. An empty file gives an empty string.
                while (queue.Count > 0)
                {
                    stringBuilder.Append(queue.Dequeue());
                    stringBuilder.Append("\n");
                }

                latestWebLogLines = stringBuilder.ToString();
            }

            return new GetLatestWebLogsOutput
            {
                LatestWebLogLines = latestWebLogLines,
            };
        }

        public FileDto DownloadWebLogs()
        {
            var logFile = this.GetLatestLogFile();
            return WrapFileContent(logFile.FullName, logFile.Name);
        }

        private FileInfo GetLatestLogFile()
        {
            // A null base directory is turned into an InvalidOperationException before the path is
            // built.
            var logFolderPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory ?? throw new InvalidOperationException(), "Logs");
            var logDirectory = new DirectoryInfo(logFolderPath);
            // Files of any name in the folder compete, ranked by last write time. First throws
            // when the folder holds no files, and GetFiles throws when the folder does not exist.
            var logFile = logDirectory
                .GetFiles("*")
                .OrderByDescending(f => f.LastWriteTime)
                .First();
            return logFile;
        }
    }
}
