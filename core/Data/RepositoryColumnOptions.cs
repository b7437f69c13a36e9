/*
 * Holds the choices a repository column allows, as several parallel lists: enum options with their
 * colors, keyed options, and entities by id and name. It also carries the column's names, type and
 * option mappings. Every list starts empty rather than null; only OptionMappings starts null.
 */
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
            // Pre-sizes the enum list to the given capacity; the list still grows beyond it.
            EnumOptions = new List<string>(capacity);
        }

        public string ColumnName { get; set; }

        public List<string> EnumOptions { get; set; } = new List<string>();

        public string Description { get; set; }

        public OptionMapping[] OptionMappings { get; set; }

        public RepositoryColumnTypes Type { get; set; }

        public List<RepositoryColumnOption> Options { get; set; } = new List<RepositoryColumnOption>();

        public string RepositoryColumnsId { get; set; }

        public string RepositoryColumnsName { get; set; }

        public bool RepositoryColumnsIsMandatory { get; set; }

        public string ColumnNameDisplay { get; set; }

        public ColumnType ColumnType { get; set; }

        public List<string> EnumColors { get; set; } = new List<string>();

        public List<NameIdDto<long>> EntityList { get; set; } = new List<NameIdDto<long>>();

        /// <summary>
        /// Adds to EnumOptions only; Options and EntityList are filled directly.
        /// </summary>
        public void Add(string option)
        {
            EnumOptions.Add(option);
        }
    }
}
