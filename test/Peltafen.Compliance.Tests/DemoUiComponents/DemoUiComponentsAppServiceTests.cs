/*
 * Checks that each demo UI component endpoint returns its input. Dates come back formatted as
 * text, a null date time is reported as Empty, an open-ended range is shown with dots, countries
 * are filtered by their starting letter, the selected list comes back as the same instance, and
 * plain text is echoed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abp;
using Peltafen.Compliance.DemoUiComponents;
using Xunit;

namespace Peltafen.Compliance.Tests.DemoUiComponents
{
    public class DemoUiComponentsAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public void Each_component_gets_its_input_back()
        {
            var service = Resolve<IDemoUiComponentsAppService>();
            var date = new DateTime(2024, 1, 5, 15, 4, 5);
            var selected = new List<NameValue<string>> { new NameValue<string>("TR", "TR") };

            Assert.Equal("2024-01-05", service.SendAndGetDate(date).Value);
            // The time part uses the current culture's long time pattern, so the expected text is
            // built with the same format.
            Assert.Equal("2024-01-05 " + date.ToString("T"), service.SendAndGetDateTime(date).Value);
            Assert.Equal("Empty", service.SendAndGetDateTime(null).Value);
            Assert.Equal("2024-01-05 - ...", service.SendAndGetDateRange(date, null).Value);
            Assert.Equal(new[] { "US", "UK" }, service.GetCountries("U").Select(c => c.Name));
            Assert.Same(selected, service.SendAndGetSelectedCountries(selected));
            Assert.Equal("hola", service.SendAndGetValue("hola").Value);
        }
    }
}
