using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A column of a repository: the property of the repository's rows it fills (DatabaseColumn), its type, whether
    /// a row needs it and whether an import must or may map it.
    /// </summary>
    public class RepositoryColumn
    {
        protected RepositoryColumn()
        {
        }

        public RepositoryColumn(string columnId, string repositoryId, string name)
        {
            Id = columnId;
            RepositoryID = repositoryId;
            Name = name;
            DatabaseColumn = name;
            IsActive = true;
        }

        public string Id { get; set; }

        [NotMapped]
        public string ID => Id;

        public string RepositoryID { get; set; }

        public string Name { get; set; }

        [NotMapped]
        public string ColumnName => Name;

        public string DatabaseColumn { get; set; }

        public RepositoryColumnTypes Type { get; set; }

        public bool IsActive { get; set; }

        public bool IsMandatory { get; set; }

        public string EnumType { get; set; }

        public ImportRequirement ImportRequirement { get; set; }

        public string LookupTableType { get; set; }

        public string LookupRepository { get; set; }

        public IEnumerable<RepositoryColumnOptions> RepositoryColumnOptions { get; set; } = new List<RepositoryColumnOptions>();

        public IEnumerable<RepositoryColumnOptions> GetRepositoryColumnsOptions()
        {
            return RepositoryColumnOptions.ToList();
        }
    }
}
