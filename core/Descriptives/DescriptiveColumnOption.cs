using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Descriptives
{
    /// <summary>
    /// The choices of a column that holds a descriptive entry.
    /// </summary>
    public class DescriptiveColumnOption : RepositoryColumnOptions
    {
        public DescriptiveColumnOption(string columnName)
        {
            ColumnName = columnName;
        }

        public DescriptiveDto[] Options { get; set; }
    }
}
