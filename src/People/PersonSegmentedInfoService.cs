/*
 * Exposes person data sets and rule evaluation under the service name "Person". Each public
 * override forwards to a more specific overload and passes the current result of
 * isSharingPeopleBetweenEmpresas(), so the sharing setting is read on every call. A null tenant id
 * is replaced by tenant 1 when data sets are loaded.
 */
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.People
{
    public partial class PersonSegmentedInfoService : SegmentedInfoServiceBase, ITransientDependency
    {
        private readonly IRepository<Country, long> _countryRepository;
        private readonly IRepository<Descriptive, long> _descriptiveRepository;
        private readonly IRepository<Empresa> _empresaRepository;
        private readonly IRepository<IdentificationType, long> _identifierRepository;
        private readonly IRepository<Pais, long> _paisRepository;
        private readonly IRepository<Provincia, long> _provinciaRepository;

        /// <summary>
        /// ABP's container supplies the six repositories; as an ITransientDependency, each
        /// resolution gets a new instance.
        /// </summary>
        public PersonSegmentedInfoService(
            IRepository<Country, long> countryRepository,
            IRepository<IdentificationType, long> identifierRepository,
            IRepository<Descriptive, long> descriptiveRepository,
            IRepository<Pais, long> paisRepository,
            IRepository<Provincia, long> provinciaRepository,
            IRepository<Empresa> empresaRepository
        )
        {
            _countryRepository = countryRepository;
            _identifierRepository = identifierRepository;
            _descriptiveRepository = descriptiveRepository;
            _paisRepository = paisRepository;
            _provinciaRepository = provinciaRepository;
            _empresaRepository = empresaRepository;
        }

        public override string ServiceName => "Person";

        public override async Task<RuleResult> ExecuteRuleAsync(int? tenantId, long personId, Rule rule)
        {
            // The sharing flag is evaluated at call time, so a change to it affects the next rule
            // run.
            return await ExecuteRuleAsync(tenantId, personId, rule, isSharingPeopleBetweenEmpresas());
        }

        public override async Task<NameValue[]> GetDataSetColumnValueOptions(int? tenantId, string dataSetName, string columnName)
        {
            // A null tenantId loads tenant 1's data sets, but the original nullable value is still
            // passed on to the option lookup below.
            List<DataSet> dataSets = await GetDataSetsAsync(tenantId.GetValueOrDefault(1), isSharingPeopleBetweenEmpresas());
            // Names are matched with ordinal, case-sensitive equality; First throws
            // InvalidOperationException if no data set or column matches.
            DataSetColumn dataSetColumn = dataSets
                                          .First(ds => ds.Name == dataSetName)
                                          .Columns
                                          .First(column => column.Name == columnName);

            return await GetDataSetColumnOptions(tenantId, dataSetColumn);
        }

        public override async Task<DataSet[]> GetDataSetsAsync(int? tenantId)
        {
            // Uses the same tenant-1 default as the option lookup and copies the list into an
            // array.
            return (await GetDataSetsAsync(tenantId.GetValueOrDefault(1), isSharingPeopleBetweenEmpresas()))
                .ToArray();
        }
    }
}
