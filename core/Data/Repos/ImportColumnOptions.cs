/*
 * The answer to an import column query: an error flag, the allowed values, and whether any
 * characters are allowed.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Repos
{
    public class ImportColumnOptions
    {
        public bool? Error { get; set; }

        public IEnumerable<string> ColumnOptions { get; set; }

        public bool AllowCharacters { get; set; }
    }
}
