/*
 * Answers import questions about a repository's entity types and columns, using the repository
 * services found through RepositoryFactory. A name ending in "_Other" is cut back to its base name
 * before lookup. An expansion type or column therefore resolves to its base repository or column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Descriptives;

namespace Peltafen.Compliance.Data.Repos
{
    /// <summary>
    /// The entity types of a tenant and the values their columns allow, answered from the repository services: an
    /// expansion type "&lt;repository&gt;_Other" exists when the services of the repository list column options, and the
    /// expansion column "&lt;column&gt;_Other" allows the values of that column's list.
    /// </summary>
    public class Contract : ITransientDependency
    {
        private const string ExpansionSuffix = "_Other";

        private readonly RepositoryFactory _repositoryFactory;

        public Contract(RepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public async Task<bool> EntityTypeExists(string entityType, int tenantId)
        {
            var repositoryName = WithoutSuffix(entityType);
            var services = _repositoryFactory.GetRepositoryServices(repositoryName);
            // A missing service and a service with no column options both give false; e.g.
            // "Employees_Other" checks the repository "Employees".
            return services != null && (await services.GetColumnsOptionsAsync(tenantId, repositoryName)).Any();
        }

        public async Task<ImportColumnOptions> GetImportExpansionColumnOptions(string repositoryName, string columnName, int tenantId)
        {
            var services = _repositoryFactory.GetRepositoryServices(repositoryName);
            if (services == null)
            {
                // Error true means no services serve the repository; the other fields keep their
                // defaults.
                return new ImportColumnOptions { Error = true };
            }

            // Only the column name loses its suffix here; repositoryName is used as given. When no
            // option list matches, AllowCharacters becomes true and the value list is empty.
            var columnOptions = (await services.GetColumnsOptionsAsync(tenantId, repositoryName))
                .FirstOrDefault(o => o.ColumnName == WithoutSuffix(columnName));

            return new ImportColumnOptions
            {
                Error = false,
                AllowCharacters = columnOptions == null,
                ColumnOptions = columnOptions == null ? new string[0] : GetValues(columnOptions)
            };
        }

        private static IEnumerable<string> GetValues(RepositoryColumnOptions columnOptions)
        {
            // A DescriptiveColumnOption yields only its option codes. Any other list yields option
            // keys, then enum options, then entity ids as text, in that order, with duplicates
            // kept.
            return columnOptions is DescriptiveColumnOption descriptive
                ? descriptive.Options.Select(o => o.Code).ToArray()
                : columnOptions.Options.Select(o => o.Key).Concat(columnOptions.EnumOptions).Concat(columnOptions.EntityList.Select(e => e.Id.ToString())).ToArray();
        }

        private static string WithoutSuffix(string name)
        {
            // Removes one trailing suffix: "Status_Other" gives "Status", and "Status" comes back
            // unchanged.
            return name.EndsWith(ExpansionSuffix) ? name.Substring(0, name.Length - ExpansionSuffix.Length) : name;
        }
    }
}
