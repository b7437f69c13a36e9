/*
 * Provides extension helpers for time-zone conversion, SQL timestamp text, newline removal and
 * color text. ToTenantDateTime reads the tenant's time zone setting, falls back to UTC when the
 * setting is empty, and then calls ToTimeZone.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Timing;

namespace Peltafen.Compliance
{
    public static class DateTimeExtensions
    {
        public static DateTime ToTimeZone(this DateTime dateTime, string timeZoneId)
        {
            // A Utc-kind value converts from UTC; Local and Unspecified values are both treated as
            // local time. The kind is cleared so that ConvertTime accepts the chosen source zone.
            var source = dateTime.Kind == DateTimeKind.Utc ? TimeZoneInfo.Utc : TimeZoneInfo.Local;
            // An unknown zone id throws TimeZoneNotFoundException.
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), source, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
        }

        /// <summary>
        /// The time in the time zone the tenant's timing setting names.
        /// </summary>
        public static DateTime ToTenantDateTime(this DateTime dateTime, int tenantId)
        {
            var timeZoneId = IocManager.Instance.Resolve<ISettingManager>().GetSettingValueForTenant(TimingSettingNames.TimeZone, tenantId);
            // An empty or missing setting means "UTC"; the tenant's stored id is passed on
            // otherwise.
            return dateTime.ToTimeZone(string.IsNullOrEmpty(timeZoneId) ? "UTC" : timeZoneId);
        }

        public static string ToSqlServerDateTimeMsFormat(this DateTime dateTime)
        {
            // The invariant culture keeps the separators fixed, and the pattern keeps
            // milliseconds; e.g. a time of 14:07:09.045 prints as "14:07:09.045" after the date.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string RemoveAllNewLines(this string value)
        {
            // Removes CRLF, a lone CR and a lone LF alike; e.g. "a\r\nb\nc" becomes "abc". Null
            // stays null.
            return value == null ? null : Regex.Replace(value, @"\r\n?|\n", string.Empty);
        }

        /// <summary>
        /// The color as #AARRGGBB.
        /// </summary>
        public static string ToHtml(this Color color)
        {
            // Alpha comes first, unlike CSS #RRGGBBAA; e.g. opaque red gives "#FFFF0000".
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }
    }
}
