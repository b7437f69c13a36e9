/*
 * Reads and writes three groups of host settings at application level: the agent module, the data
 * source and the Zoho editor. Each Get method builds its DTO from the application values. Its
 * Update counterpart writes the same keys back one at a time, so a DTO that is read and then saved
 * unchanged keeps every value. Booleans are read as typed values and written as lower-case text.
 * Strings are stored as they arrive.
 */
using System.Threading.Tasks;
using Abp.Configuration;
using Peltafen.Compliance.Configuration.Host.AppSettingsDtos;

namespace Peltafen.Compliance.Configuration.Host
{
    public partial class HostAppSettingsApplicationService
    {
        /// <summary>
        /// Only the IsEnabled flag is read, parsed as a bool from the application-level value.
        /// </summary>
        private async Task<AgentModuleSettingsEditDto> GetAgentModuleSettings()
        {
            return new AgentModuleSettingsEditDto
            {
                IsEnabled = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.AgentModule.IsEnabled)
            };
        }

        /// <summary>
        /// DataProvider and ObtainFrom come back as raw strings, and KeepInCache is parsed as a
        /// bool.
        /// </summary>
        private async Task<DataModuleSettingsEditDto> GetDataModuleSettings()
        {
            return new DataModuleSettingsEditDto
            {
                DataProvider = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.DataSourceConfiguration.DataProvider),
                KeepInCache = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.DataSourceConfiguration.KeepInCache),
                ObtainFrom = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.DataSourceConfiguration.ObtainFrom)
            };
        }

        /// <summary>
        /// The API key and service URL are read as plain strings, beside the enabled flag.
        /// </summary>
        private async Task<ZohoEditorSettingsEditDto> GetZohoEditorSettings()
        {
            return new ZohoEditorSettingsEditDto
            {
                IsEnabled = await SettingManager.GetSettingValueForApplicationAsync<bool>(AppSettings.ZohoEditor.IsEnabled),
                ApiKey = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.ZohoEditor.ApiKey),
                ServiceUrl = await SettingManager.GetSettingValueForApplicationAsync(AppSettings.ZohoEditor.ServiceUrl)
            };
        }

        private async Task UpdateAgentModuleSettings(AgentModuleSettingsEditDto settings)
        {
            // bool.ToString() gives "True" or "False". Lowering it stores "true" or "false", which
            // the typed read in GetAgentModuleSettings parses back.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.AgentModule.IsEnabled, settings.IsEnabled.ToString().ToLower());
        }

        private async Task UpdateDataModuleSettings(DataModuleSettingsEditDto settings)
        {
            // The three keys are written in sequence, each awaited before the next starts.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.DataSourceConfiguration.DataProvider, settings.DataProvider);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.DataSourceConfiguration.KeepInCache, settings.KeepInCache.ToString().ToLower());
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.DataSourceConfiguration.ObtainFrom, settings.ObtainFrom);
        }

        private async Task UpdateZohoEditorSettings(ZohoEditorSettingsEditDto settings)
        {
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ZohoEditor.IsEnabled, settings.IsEnabled.ToString().ToLower());
            // The key and URL are written exactly as the DTO holds them, with no trimming or
            // check.
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ZohoEditor.ApiKey, settings.ApiKey);
            await SettingManager.ChangeSettingForApplicationAsync(AppSettings.ZohoEditor.ServiceUrl, settings.ServiceUrl);
        }
    }
}
