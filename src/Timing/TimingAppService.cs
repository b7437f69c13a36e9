/*
 * Lists time zones for clients, either as name/value pairs or as combobox items with the requested
 * zone preselected; both come from the scope-based GetTimezones overload called with
 * SettingScopes.All.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Configuration;
using Peltafen.Compliance.Timing.Dto;

namespace Peltafen.Compliance.Timing
{
    public partial class TimingAppService : ComplianceAppServiceBase, ITimingAppService
    {
        private readonly ITimeZoneService _timeZoneService;

        public TimingAppService(ITimeZoneService timeZoneService)
        {
            _timeZoneService = timeZoneService;
        }

        public async Task<ListResultDto<NameValueDto>> GetTimezones(GetTimezonesInput input)
        {
            // The input is not consulted, and all scopes are always requested.
            var timezones = await GetTimezones(SettingScopes.All);
            return new ListResultDto<NameValueDto>(timezones);
        }

        public async Task<List<ComboboxItemDto>> GetTimezoneComboboxItems(GetTimezoneComboboxItemsInput input)
        {
            var timezones = await GetTimezones(SettingScopes.All);

            // Each zone's Value becomes the item value and its Name the display text.
            var items = timezones.Select(e => new ComboboxItemDto(e.Value, e.Name)).ToList();

            // Only the first item whose value equals SelectedTimeZoneId is marked; with no match,
            // nothing is selected.
            var selectedItem = items.FirstOrDefault(e => e.Value == input.SelectedTimeZoneId);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
            }

            return items;
        }
    }
}
