using System.Linq;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.EntityFrameworkCore.Seed
{
    /// <summary>
    /// The repositories a file or API import can fill: the descriptive tables of countries, lines of business and
    /// financial entities, each row a code and a name.
    /// </summary>
    public class RepositoryCatalogueBuilder
    {
        private readonly ComplianceDbContext _context;

        public RepositoryCatalogueBuilder(ComplianceDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            AddDescriptiveRepository(AuthorizationCommons.Routes.Country, "Países");
            AddDescriptiveRepository(AuthorizationCommons.Routes.MainActivity, "Lineas de Negocio");
            AddDescriptiveRepository(AuthorizationCommons.Routes.Bank, "Entidades Financieras");
            _context.SaveChanges();
        }

        private void AddDescriptiveRepository(string name, string friendlyName)
        {
            if (_context.Repositories.Any(r => r.RepositoryName == name))
            {
                return;
            }

            var repository = new Repository(name) { FriendlyName = friendlyName };
            foreach (var columnName in new[] { "Code", "Name" })
            {
                repository.Columns.Add(new RepositoryColumn($"{repository.ID}.{columnName}", repository.ID, columnName)
                {
                    DatabaseColumn = columnName,
                    IsActive = true,
                    Type = RepositoryColumnTypes.String,
                    IsMandatory = true,
                    ImportRequirement = ImportRequirement.Required
                });
            }

            _context.Repositories.Add(repository);
        }
    }
}
