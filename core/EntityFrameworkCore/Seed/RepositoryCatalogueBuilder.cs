/*
 * Registers the import repositories by adding Repository rows with their columns and saving them
 * once at the end. A repository whose name already exists is skipped whole, so a rerun adds only
 * the missing ones. Columns of an existing repository are never compared or updated.
 */
using System.Linq;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.EntityFrameworkCore.Seed
{
    /// <summary>
    /// The repositories a file or API import can fill: the descriptive tables of countries, lines of business and
    /// financial entities, each row a code and a name; the people: persons, customers, suppliers, their addresses,
    /// activities and corporate structures.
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
            // Descriptive tables take only a code and a name, keyed by their route names.
            AddDescriptiveRepository(AuthorizationCommons.Routes.Country, "Países");
            AddDescriptiveRepository(AuthorizationCommons.Routes.MainActivity, "Lineas de Negocio");
            AddDescriptiveRepository(AuthorizationCommons.Routes.Bank, "Entidades Financieras");
            // The first array lists the columns an import must supply and the second the optional
            // ones. The values are column names as stored, so they must match the target table's
            // columns.
            AddRepository(EntityNames.Person, "Personas", new[] { "IdentificationTypeId", "IdentificationNumber" },
                new[] { "CommonsEmpresaId", "CommonsSucursalId", "Surname", "Name", "FechaNacimiento", "ExternalCustomerNo", "Nationality", "Email", "Phone" });
            AddRepository(EntityNames.Customer, "Clientes", new[] { "IdentificationType", "IdentificationNumber" },
                new[] { "BusinessName", "BusinessCommercialTradeName", "Nationality", "Status", "ClientType", "CommonsEmpresaId", "CommonsSucursalId", "CondominioFiscal" });
            AddRepository(EntityNames.Supplier, "Proveedores", new[] { "IdentificationType", "IdentificationNumber" },
                new[] { "BusinessName", "BusinessCommercialTradeName", "Nationality", "CommonsEmpresaId", "CommonsSucursalId" });
            AddRepository(EntityNames.Domicilio, "Domicilios", new[] { "PersonId" },
                new[] { "CommonsEmpresaId", "CommonsPaisId", "CommonsProvinciaId", "City", "Country", "District", "Province", "PrimaryStreetName", "PrimaryStreetNumber", "PostalCode", "IsSecondaryDomicile" });
            AddRepository(EntityNames.PersonActividad, "Actividades de personas", new[] { "IdentificationTypeId", "IdentificationNumber", "CodigoActividad" },
                new[] { "CommonsEmpresaId", "CommonsDescriptiveId", "NombreActividad", "TipoActividad" });
            AddRepository(EntityNames.CorporateStructure, "Estructuras societarias", new[] { "IdentificationTypeId", "IdentificationNumber", "Name" },
                new[] { "CommonsEmpresaId", "CommonsDescriptiveId" });
            // One SaveChanges writes all new repositories and columns together. When everything
            // already exists, nothing is written.
            _context.SaveChanges();
        }

        /// <summary>
        /// A repository whose rows carry the columns as text, those required first.
        /// </summary>
        private void AddRepository(string name, string friendlyName, string[] required, string[] optional)
        {
            // The check queries the database, not additions still unsaved in this run, so it
            // relies on each name being passed once per run, as Create does.
            if (_context.Repositories.Any(r => r.RepositoryName == name))
            {
                return;
            }

            var repository = new Repository(name) { FriendlyName = friendlyName };
            // Required columns come first, then optional ones, each in the order given. A name
            // present in both arrays is added twice, and both copies are marked required.
            foreach (var columnName in required.Concat(optional))
            {
                // A single Contains test drives both IsMandatory and ImportRequirement, so the two
                // flags always agree.
                var isRequired = required.Contains(columnName);
                // ID is read right after construction. A repository ID of R and the column Email
                // give the column id R.Email, with DatabaseColumn Email and the text type.
                repository.Columns.Add(new RepositoryColumn($"{repository.ID}.{columnName}", repository.ID, columnName)
                {
                    DatabaseColumn = columnName,
                    IsActive = true,
                    Type = RepositoryColumnTypes.String,
                    IsMandatory = isRequired,
                    ImportRequirement = isRequired ? ImportRequirement.Required : ImportRequirement.Optional
                });
            }

            _context.Repositories.Add(repository);
        }

        private void AddDescriptiveRepository(string name, string friendlyName)
        {
            if (_context.Repositories.Any(r => r.RepositoryName == name))
            {
                return;
            }

            var repository = new Repository(name) { FriendlyName = friendlyName };
            // Every descriptive repository gets exactly Code and Name, both mandatory and required
            // for import.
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
