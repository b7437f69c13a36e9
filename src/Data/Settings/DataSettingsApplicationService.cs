/*
 * Tenant-side endpoints, guarded by the data configuration permission, that read and save the data
 * source settings. Reads return the values for the current scope. Saves are stored for the current
 * session's tenant.
 */
using Abp.Authorization;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Configuration;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data.Settings
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    [AbpAuthorize(AppPermissions.Data_Configuration)]
    public class DataSettingsApplicationService : ComplianceAppServiceBase, IDataSettingsApplicationService
    {
        public DataSettingsApplicationService()
        {
        }

        [HttpGet]
        public async Task<DataSettingsEditDto> GetSettings()
        {
            // The three settings are read one after another, and each value comes back as the
            // stored string.
            return new DataSettingsEditDto
            {
                DataProvider = await SettingManager.GetSettingValueAsync(AppSettings.DataSourceConfiguration.DataProvider),
                KeepInCache = await SettingManager.GetSettingValueAsync(AppSettings.DataSourceConfiguration.KeepInCache),
                ObtainFrom = await SettingManager.GetSettingValueAsync(AppSettings.DataSourceConfiguration.ObtainFrom)
            };
        }

        [HttpPost]
        public async Task UpdateSettings(DataSettingsEditDto settings)
        {
            // Saved for the current tenant; DataProvider is read by GetSettings but never updated
            // here.
            await SettingManager.ChangeSettingForTenantAsync(AbpSession.GetTenantId(), AppSettings.DataSourceConfiguration.ObtainFrom, settings.ObtainFrom);
            // KeepInCache is stored through ToString. Both saves use AbpSession.GetTenantId, which
            // throws when the session has no tenant.
            await SettingManager.ChangeSettingForTenantAsync(AbpSession.GetTenantId(), AppSettings.DataSourceConfiguration.KeepInCache, settings.KeepInCache.ToString());
        }
    }
}
