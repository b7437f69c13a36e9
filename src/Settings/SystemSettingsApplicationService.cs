/*
 * Lets tenant administrators read and save a tenant's system settings, which are kept as one JSON
 * string under AppSettings.SystemSettings, while GetOptions supplies the choice lists an edit form
 * needs.
 */
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Peltafen.Compliance.Authorization.Users;
using Microsoft.AspNetCore.Mvc;
using Abp.Authorization;
using Abp.ObjectMapping;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Configuration;

namespace Peltafen.Compliance.Settings
{
    /// <summary>
    /// Callable only in tenant context and only with the tenant settings permission.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    [AbpAuthorize("Pages.Administration.Tenant.Settings")]
    public class SystemSettingsApplicationService: ComplianceAppServiceBase, ISystemSettingsApplicationService
    {

        [HttpGet]
        public async Task<SystemSettingsOptions> GetOptions()
        {
            var options = new SystemSettingsOptions
            {
                FirstDaysOfWeekOptions = AppEnumHelper.GetMyEnumComboboxItems<FirstDaysOfWeek>()
            };

            var admins = await UserManager.GetTenantAdminsAsync();
            // Tenant admins are mapped to NameValueDto<long> entries for selection.
            options.TenantAdmins = ObjectMapper.Map<Abp.Application.Services.Dto.NameValueDto<long>[]>(admins);

            return options;
        }

        public async Task<SystemSettingsEditDto> GetSettings()
        {
            // Reads the value resolved for the current context and deserializes the whole JSON
            // into the edit DTO.
            var settings = await SettingManager.GetSettingValueAsync(AppSettings.SystemSettings);

            return System.Text.Json.JsonSerializer.Deserialize<SystemSettingsEditDto>(settings);
        }

        public async Task UpdateSystemSettings(SystemSettingsEditDto settings)
        {
            // The whole DTO is serialized and replaces the stored value for the current tenant, so
            // any field left unset is saved as its default.
            await SettingManager.ChangeSettingForTenantAsync(
                AbpSession.GetTenantId(),
                AppSettings.SystemSettings,
                System.Text.Json.JsonSerializer.Serialize(settings));
        }

    }
}
