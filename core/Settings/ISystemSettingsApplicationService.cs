/*
 * Reads the available setting options and the current system settings, and writes an edited
 * settings object back.
 */
using System.Threading.Tasks;
using Abp.Application.Services;

namespace Peltafen.Compliance.Settings
{
    public interface ISystemSettingsApplicationService : IApplicationService
    {
        Task<SystemSettingsOptions> GetOptions();

        Task<SystemSettingsEditDto> GetSettings();

        Task UpdateSystemSettings(SystemSettingsEditDto settings);
    }
}
