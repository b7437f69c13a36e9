/*
 * Checks that the time-zone list starts with a "Default [UTC]" entry whose value is empty and
 * includes real zones. It also checks that the combobox items mark exactly the requested zone and
 * match the list in count.
 */
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Timing;
using Peltafen.Compliance.Timing.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Timing
{
    public class TimingAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task Time_zones_are_listed_after_the_default_and_the_selected_one_is_marked()
        {
            var timingAppService = Resolve<ITimingAppService>();

            var timezones = (await timingAppService.GetTimezones(new GetTimezonesInput())).Items;
            var items = await timingAppService.GetTimezoneComboboxItems(new GetTimezoneComboboxItemsInput { SelectedTimeZoneId = "UTC" });

            Assert.Equal(("Default [UTC]", ""), (timezones[0].Name, timezones[0].Value));
            Assert.Contains(timezones, t => t.Value == "Europe/Madrid");
            // Assert.Single fails unless exactly one item is marked selected, and that item must
            // be UTC.
            Assert.Equal("UTC", Assert.Single(items, i => i.IsSelected).Value);
            // Equal counts mean the combobox builds one item per listed zone, the default entry
            // included.
            Assert.Equal(timezones.Count, items.Count);
        }
    }
}
