using System;
using System.Globalization;
using Abp.Authorization;
using Castle.Core.Logging;

namespace Peltafen.Compliance
{
    /// <summary>
    /// Values read from records, arguments and JSON, converted as the invariant culture writes them.
    /// </summary>
    public static class ConversionExtensions
    {
        public static long AsLong(this object value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static int AsInt(this object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static Guid AsGuid(this object value)
        {
            return value is Guid guid ? guid : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A text that is no number (null, the JSON "null") counts as 0.
        /// </summary>
        public static decimal AsDecimal(this string value)
        {
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        public static bool EqualsInvariantCultureIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Logs the error unless it is a refused authorization, which is the caller's business.
        /// </summary>
        public static void ErrorIfNotUnauthorized(this ILogger logger, Exception exception)
        {
            if (exception is not AbpAuthorizationException)
            {
                logger.Error(exception.Message, exception);
            }
        }
    }
}
