/*
 * True for null, empty or all-whitespace text.
 */
namespace Peltafen.Compliance.Extensions
{
    public static class StringExtensions
    {
        public static bool IsWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
