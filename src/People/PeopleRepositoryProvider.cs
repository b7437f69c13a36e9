/*
 * Exposes the person entity's Default-identifier form configurations as repositories, one per
 * configuration, ordered by Order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    [UnitOfWork]
    public class PeopleRepositoryProvider : RepositoryProvider, ITransientDependency
    {
        public override string Caption => "Personas";

        public override async Task<Repository> GetRepositoryAsync(int? tenantId, string name)
        {
            var configs = await GetConfigsAsync(tenantId, name);
            if (configs.IsNullOrEmpty())
                return null;

            // Prefers the single Default-identifier config. SingleOrDefault throws if there are
            // several, and First throws if no repository has that config's EntityName.
            var config = configs.SingleOrDefault(x => x.IdentifierType == IdentifierType.Default) ?? configs.First();
            return (await GetRepositoriesAsync(tenantId)).First(x => x.Name == config.EntityName);
        }

        public override async Task<IEnumerable<Repository>> GetRepositoriesAsync(int? tenantId)
        {
            const string entityName = EntityNames.Person;
            var configsTable = (await GetAllConfigsAsync(tenantId));

            // Only Person configs with the Default identifier type become repositories, each
            // carrying its configured form fields.
            return configsTable.Where(x => x.EntityName == entityName && x.IdentifierType == IdentifierType.Default)
                .OrderBy(p => p.Order)
                .Select(x => new Repository(x.EntityName, x.FormFields));
        }
    }
}
