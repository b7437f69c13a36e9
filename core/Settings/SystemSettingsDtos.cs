using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Settings
{
    public class SystemSettingsOptions
    {
        public List<ComboboxItemDto> FirstDaysOfWeekOptions { get; set; }

        public NameValueDto<long>[] TenantAdmins { get; set; }
    }

    /// <summary>
    /// The tenant's system settings, kept together as one JSON value: the values offered by the options.
    /// </summary>
    public class SystemSettingsEditDto
    {
        public FirstDaysOfWeek FirstDayOfWeek { get; set; }

        public long? TenantAdminUserId { get; set; }
    }
}
