/*
 * Keeps a culture name and returns the number formatting of that culture.
 */
using System.Globalization;

namespace Peltafen.Compliance.Core
{
    public class Culture
    {
        public Culture(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public NumberFormatInfo GetNumberFormatInfo()
        {
            // CultureInfo.GetCultureInfo throws CultureNotFoundException when the name is not a
            // known culture.
            return CultureInfo.GetCultureInfo(Name).NumberFormat;
        }
    }
}
