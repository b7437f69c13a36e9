using System.Collections.Generic;

namespace Peltafen.Compliance.Data
{
    public class RepositoryColumnOptions
    {
        public RepositoryColumnOptions()
        {
        }

        public RepositoryColumnOptions(string columnName, int capacity)
        {
            ColumnName = columnName;
            EnumOptions = new List<string>(capacity);
        }

        public string ColumnName { get; set; }

        public List<string> EnumOptions { get; set; } = new List<string>();

        public void Add(string option)
        {
            EnumOptions.Add(option);
        }
    }
}
