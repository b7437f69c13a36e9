using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Configuration;

namespace Peltafen.Compliance.Timing
{
    public partial class TimingAppService
    {
        /// <summary>
        /// Every zone of the system, after a first entry with an empty value that stands for the
        /// default zone of the given scope.
        /// </summary>
        private async Task<List<NameValueDto>> GetTimezones(SettingScopes defaultTimezoneScope)
        {
            var defaultTimezone = await _timeZoneService.GetDefaultTimezoneAsync(defaultTimezoneScope, AbpSession.TenantId);
            var timezones = new List<NameValueDto> { new NameValueDto(L("DefaultWithValue", defaultTimezone), string.Empty) };
            timezones.AddRange(_timeZoneService.GetSystemTimezones());
            return timezones;
        }
    }
}
