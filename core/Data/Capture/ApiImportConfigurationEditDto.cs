/*
 * What the edit screen of an API import configuration loads: its id, repository, API settings and
 * the column options offered for mapping.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class ApiImportConfigurationEditDto
    {
        public long Id { get; set; }

        public string RepositoryName { get; set; }

        public ImportApiConfiguration ImportApiConfiguration { get; set; }

        public RepositoryColumnOptions[] ColumnNameOptions { get; set; }
    }
}
