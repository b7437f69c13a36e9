/*
 * Reads and writes host-level settings for three modules, and only callers holding the host
 * settings permission may do so. GetSettings awaits one getter per module in turn and bundles the
 * results into a single edit DTO. UpdateSettings takes that same DTO and hands each section to its
 * matching updater.
 */
using Abp.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Peltafen.Compliance.Configuration.Host.AppSettingsDtos;

namespace Peltafen.Compliance.Configuration.Host
{
    [AbpAuthorize(AppPermissions.Pages_Administration_Host_Settings)]
    public partial class HostAppSettingsApplicationService : ComplianceAppServiceBase, IHostAppSettingsApplicationService
    {
        [HttpGet]

        public async Task<AppSettingsEditDto> GetSettings()
        {

            var agentModuleSettings = await GetAgentModuleSettings();
            var dataModuleSettings = await GetDataModuleSettings();
            var zohoEditorSettings = await GetZohoEditorSettings();

            return new AppSettingsEditDto
            {
                AgentModuleSettings = agentModuleSettings,
                DataModuleSettings = dataModuleSettings,
                ZohoEditorSettings = zohoEditorSettings
            };
        }

        [HttpPost]
        public async Task UpdateSettings(AppSettingsEditDto settings)
        {
            // The updates run one after another, so if one throws, the later sections are not
            // written.
            await UpdateAgentModuleSettings(settings.AgentModuleSettings);
            await UpdateDataModuleSettings(settings.DataModuleSettings);
            await UpdateZohoEditorSettings(settings.ZohoEditorSettings);
        }
    }
}
