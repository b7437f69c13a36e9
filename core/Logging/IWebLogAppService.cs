/*
 * Gives the latest web log lines as text, or the log as a downloadable file.
 */
using Abp.Application.Services;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Logging.Dto;

namespace Peltafen.Compliance.Logging
{
    public interface IWebLogAppService : IApplicationService
    {
        GetLatestWebLogsOutput GetLatestWebLogs();

        FileDto DownloadWebLogs();
    }
}
