/*
 * Declares demo calls that take UI component inputs and return results. A date, date-time, date
 * range or plain string comes back as a string output. A search term or a selection of countries
 * comes back as a country name-value list.
 */
using System;
using System.Collections.Generic;
using Abp;
using Abp.Application.Services;
using Peltafen.Compliance.DemoUiComponents.Dto;

namespace Peltafen.Compliance.DemoUiComponents
{
    public interface IDemoUiComponentsAppService : IApplicationService
    {
        DateToStringOutput SendAndGetDate(DateTime? date);

        DateToStringOutput SendAndGetDateTime(DateTime? date);

        DateToStringOutput SendAndGetDateRange(DateTime? startDate, DateTime? endDate);

        List<NameValue<string>> GetCountries(string searchTerm);

        List<NameValue<string>> SendAndGetSelectedCountries(List<NameValue<string>> selectedCountries);

        StringOutput SendAndGetValue(string input);
    }
}
