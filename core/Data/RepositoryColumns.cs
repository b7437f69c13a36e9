/*
 * The list type in which Repository owns its columns; one constructor copies a given sequence.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data
{
    public class RepositoryColumns : List<RepositoryColumn>
    {
        public RepositoryColumns()
        {
        }

        public RepositoryColumns(IEnumerable<RepositoryColumn> columns)
            : base(columns)
        {
        }
    }
}
