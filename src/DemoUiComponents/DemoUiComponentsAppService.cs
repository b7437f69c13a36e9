/*
 * Demo endpoints for UI components. They format dates as text, filter a fixed country list and
 * echo inputs back unchanged.
 */
using Abp;
using Abp.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.DemoUiComponents.Dto;

namespace Peltafen.Compliance.DemoUiComponents
{
    [AbpAuthorize(AppPermissions.Pages_DemoUiComponents)]
    public class DemoUiComponentsAppService : ComplianceAppServiceBase, IDemoUiComponentsAppService
    {
        public DateToStringOutput SendAndGetDate(DateTime? date)
        {
            // Gives year-month-day text, or "Empty" when no date is sent.
            return new DateToStringOutput { Value = date.HasValue ? date.Value.ToString("yyyy-MM-dd") : "Empty" };
        }

        public DateToStringOutput SendAndGetDateTime(DateTime? date)
        {
            // "T" is the long time pattern of the current culture, so the time part differs by
            // culture.
            return new DateToStringOutput { Value = date.HasValue ? date.Value.ToString("yyyy-MM-dd ") + date.Value.ToString("T") : "Empty" };
        }

        public DateToStringOutput SendAndGetDateRange(DateTime? startDate, DateTime? endDate)
        {
            // A missing start or end is shown as "...", so two nulls give "... - ...".
            return new DateToStringOutput { Value = $"{(startDate.HasValue ? startDate.Value.ToString("yyyy-MM-dd") : "...")} - {(endDate.HasValue ? endDate.Value.ToString("yyyy-MM-dd") : "...")}" };
        }

        public List<NameValue<string>> GetCountries(string searchTerm)
        {
            NameValue<string>[] countries = new NameValue<string>[]
            {
                new NameValue<string>("TR", "TR"),
                new NameValue<string>("US", "US"),
                new NameValue<string>("UK", "UK")
            };
            // Matching is case-sensitive and by substring: "U" returns US and UK, "u" returns
            // none, and an empty or null term returns all three.
            return countries.Where(c => string.IsNullOrEmpty(searchTerm) || c.Name.Contains(searchTerm)).ToList();
        }

        public List<NameValue<string>> SendAndGetSelectedCountries(List<NameValue<string>> selectedCountries)
        {
            return selectedCountries;
        }

        public StringOutput SendAndGetValue(string input)
        {
            return new StringOutput { Value = input };
        }
    }
}
