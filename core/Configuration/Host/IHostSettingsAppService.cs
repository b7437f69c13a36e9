/*
 * Contract for loading the whole host settings page as one HostSettingsEditDto and saving it back
 * in one call.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Configuration.Host.Dto;

namespace Peltafen.Compliance.Configuration.Host
{
    public interface IHostSettingsAppService : IApplicationService
    {
        Task<HostSettingsEditDto> GetAllSettings();

        Task UpdateAllSettings(HostSettingsEditDto input);
    }
}
