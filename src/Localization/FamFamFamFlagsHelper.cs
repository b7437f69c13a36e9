/*
 * Turns a flag class name into a locale code by removing every "flag-" and "flag " substring, then
 * renaming four codes, for example "flag-br" becomes "br" and then "pt".
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Localization
{
    public static class FamFamFamFlagsHelper
    {
        public static List<string> FlagClassNames = new();

        public static string GetCountryCode(string famfamFlagName)
        {
            // Replace removes these substrings anywhere in the name, not only at the start; a null
            // name throws before anything is replaced.
            var result = famfamFlagName.Replace("flag-", "").Replace("flag ", "");

            if (result == "br")
            {
                result = "pt";
            }
            else if (result == "kr")
            {
                result = "ko";
            }
            else if (result == "nb")
            {
                result = "no";
            }
            else if (result == "sr-cy")
            {
                result = "sr";
            }

            return result;
        }
    }
}
