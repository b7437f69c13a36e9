/*
 * Works out time zones from ABP settings and from the operating system. The default for a scope is
 * read from the level above it, ending at the setting definition's default. The system list is
 * sorted for display, with each zone's display name and id. The service reads settings and writes
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Timing;

namespace Peltafen.Compliance.Timing
{
    public class TimeZoneService : ITimeZoneService, ITransientDependency
    {
        private readonly ISettingManager _settingManager;
        private readonly ISettingDefinitionManager _settingDefinitionManager;

        public TimeZoneService(ISettingManager settingManager, ISettingDefinitionManager settingDefinitionManager)
        {
            _settingManager = settingManager;
            _settingDefinitionManager = settingDefinitionManager;
        }

        /// <summary>
        /// The zone that applies at a scope when it sets none itself: a user inherits the tenant's
        /// (or, without a tenant, the application's), a tenant the application's, and the
        /// application the setting's default.
        /// </summary>
        public async Task<string> GetDefaultTimezoneAsync(SettingScopes scope, int? tenantId)
        {
            // SettingScopes is compared by equality here, so a combined value such as User or
            // Tenant falls through to the definition default.
            if (scope == SettingScopes.User)
            {
                return tenantId.HasValue
                    ? await _settingManager.GetSettingValueForTenantAsync(TimingSettingNames.TimeZone, tenantId.Value)
                    : await _settingManager.GetSettingValueForApplicationAsync(TimingSettingNames.TimeZone);
            }

            if (scope == SettingScopes.Tenant)
            {
                return await _settingManager.GetSettingValueForApplicationAsync(TimingSettingNames.TimeZone);
            }

            // Reached for the Application scope and any other value. The definition's default is
            // returned even if the application-level setting was changed.
            return _settingDefinitionManager.GetSettingDefinition(TimingSettingNames.TimeZone).DefaultValue;
        }

        public List<NameValueDto> GetSystemTimezones()
        {
            // Sorted by base offset, then by display name, so zones with equal offsets are listed
            // alphabetically. Each item's name is the display name and its value the zone id. For
            // example, two +01:00 zones come out in alphabetical order after every zone with a
            // smaller offset. The base offset leaves daylight saving out of the order.
            return TimeZoneInfo.GetSystemTimeZones()
                .OrderBy(tz => tz.BaseUtcOffset)
                .ThenBy(tz => tz.DisplayName)
                .Select(tz => new NameValueDto(tz.DisplayName, tz.Id))
                .ToList();
        }
    }
}
