using System;
using System.Collections.Generic;
using System.Linq;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance
{
    public static class AppEnumHelper
    {
        /// <summary>
        /// One item a value of the enum, its number as value and its name as text.
        /// </summary>
        public static List<ComboboxItemDto> GetMyEnumComboboxItems<TEnum>() where TEnum : struct, Enum
        {
            return Enum.GetValues<TEnum>()
                .Select(e => new ComboboxItemDto(Convert.ToInt32(e).ToString(), e.ToString()))
                .ToList();
        }
    }
}
