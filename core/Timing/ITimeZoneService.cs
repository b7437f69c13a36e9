/*
 * A contract for finding the default time zone at a setting scope, optionally for a tenant, and
 * for listing the system's time zones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Configuration;

namespace Peltafen.Compliance.Timing
{
    public interface ITimeZoneService
    {
        Task<string> GetDefaultTimezoneAsync(SettingScopes scope, int? tenantId);

        List<NameValueDto> GetSystemTimezones();
    }
}
