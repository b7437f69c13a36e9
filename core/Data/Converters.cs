/*
 * Converts imported text to the value type of a repository column, using the invariant culture so
 * that results do not depend on server settings. Convert returns false when the text does not fit
 * the type, and the importer turns that into an error. IsNullValue detects the "NULL" marker text.
 */
using System;
using System.Globalization;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// Reads the text of an imported value as the type of its column (invariant culture).
    /// </summary>
    public static class Converters
    {
        public static bool Convert(RepositoryColumnTypes type, string text, out object value)
        {
            value = null;
            // Null text always counts as a success, with a null value.
            if (text == null)
            {
                return true;
            }

            switch (type)
            {
                case RepositoryColumnTypes.String:
                    // String values are kept as they are; the other types are trimmed before they
                    // are parsed.
                    value = text;
                    return true;
                // Integers are parsed as long, so " 42 " gives 42L. A type whose parse fails falls
                // through to default and returns false.
                case RepositoryColumnTypes.Integer when long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer):
                    value = integer;
                    return true;
                // NumberStyles.Number allows a thousands separator and a decimal point, so
                // "1,234.50" gives 1234.50m.
                case RepositoryColumnTypes.Decimal when decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var number):
                    value = number;
                    return true;
                // bool.TryParse accepts only "true" or "false", in any letter case. Text such as
                // "1" or "yes" fails.
                case RepositoryColumnTypes.Boolean when bool.TryParse(text.Trim(), out var boolean):
                    value = boolean;
                    return true;
                case RepositoryColumnTypes.DateTime when DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    value = date;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whether the text is the marker of a missing value ("NULL").
        /// </summary>
        public static bool IsNullValue(RepositoryColumnTypes type, string text)
        {
            return text != null && string.Equals(text.Trim(), "NULL", StringComparison.OrdinalIgnoreCase);
        }
    }
}
