using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// A list that tells whatever built something from it that it changed since.
    /// </summary>
    public class StaleList<T> : List<T>
    {
        public bool Stale { get; set; }
    }
}
