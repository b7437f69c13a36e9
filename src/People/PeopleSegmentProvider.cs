/*
 * Builds person segments by joining the tenant's form configurations with the person repositories
 * from PeopleRepositoryProvider. A named segment is returned only when a matching repository
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.People
{
    public class PeopleSegmentProvider : SegmentProvider, ITransientDependency
    {
        public PeopleSegmentProvider()
        {
            
        }

        public override string Caption => "Personas";

        /// <summary>
        /// Returns null when no config carries this name or no repository backs the first config.
        /// Otherwise it returns the segment named after the first config, which must exist or First
        /// throws.
        /// </summary>
        public override async Task<Segment> GetSegmentAsync(int? tenantId, string name)
        {
            var configs = await GetConfigsAsync(tenantId, name);
            if (configs.IsNullOrEmpty())
                return null;

            const string entityName = EntityNames.Person;

            var repoProvider = new PeopleRepositoryProvider();
            if ((await repoProvider.GetRepositoryAsync(tenantId, configs.First().Name)) is null)
                return null;

            return
                (await GetSegmentsAsync(tenantId))
                .Where(x => x.EntityName == entityName)
                .Where(x => x.Name == configs.First().Name)
                .ToList()
                .First();
        }

        public override async Task<IEnumerable<Segment>> GetSegmentsAsync(int? tenantId)
        {
            var configsTable = (await GetAllConfigsAsync(tenantId));
            var configs = configsTable.OrderBy(p => p.Order);

            var repoProvider = new PeopleRepositoryProvider();
            IEnumerable<Repository> repos = await repoProvider.GetRepositoriesAsync(tenantId);

            // Keeps configs whose EntityName matches a person repository and whose TabName equals
            // Name ignoring case, or is null. A config named "Datos" with TabName "datos"
            // qualifies; one with TabName "Otros" does not.
            return
                from config in configs
                join repo in repos on config.EntityName equals repo.Name
                where
                    repo.Name == EntityNames.Person
                    //El nombre del segmento debe ser igual al nombre del tab
                    && (config.TabName ?? config.Name).Equals(config.Name, System.StringComparison.InvariantCultureIgnoreCase)
                select
                    new Segment
                    {
                        // Fields come from the joined repository, and FormConfig keeps the whole
                        // config so that TabName and Id can be read from the segment later.
                        Name = config.Name,
                        EntityName = config.EntityName,
                        CssClass = config.CssClass,
                        Fields = repo.Fields,
                        FormConfig = config,
                        Order = config.Order
                    };
        }
    }
}
