using System.Collections.Generic;
using System.Collections.Immutable;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// The columns a data set's query selects, their order, and those left out of risk matrix concepts.
    /// </summary>
    public class SelectClause
    {
        public List<RepositoryColumn> Columns { get; set; } = new List<RepositoryColumn>();

        public ImmutableList<string> SortOrder { get; set; } = ImmutableList<string>.Empty;

        public List<RepositoryColumn> ExcludeColumns { get; set; } = new List<RepositoryColumn>();
    }
}
