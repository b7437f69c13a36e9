/*
 * Host-side contract for reading and saving the module settings. GetSettings and UpdateSettings
 * exchange the same AppSettingsEditDto shape.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Configuration.Host.AppSettingsDtos;

namespace Peltafen.Compliance.Configuration.Host
{
    public interface IHostAppSettingsApplicationService : IApplicationService
    {
        Task<AppSettingsEditDto> GetSettings();

        Task UpdateSettings(AppSettingsEditDto settings);
    }
}
