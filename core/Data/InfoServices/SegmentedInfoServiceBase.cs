using System.Collections.Generic;
using System.Threading.Tasks;
using Abp;
using Abp.Runtime.Session;
using Peltafen.Compliance.Data.Rules;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// An info service of one area (ServiceName) that works on a given tenant; the rule builder asks it for the
    /// tenant of the session.
    /// </summary>
    public abstract class SegmentedInfoServiceBase : ISegmentedInfoService
    {
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public abstract string ServiceName { get; }

        public string Name => ServiceName;

        public int QueryVersionNumber { get; set; }

        public bool IsValid { get; set; }

        public long IdRelation { get; set; }

        public IEnumerable<ISegmentedInfoService> ResultSegment { get; set; } = new ISegmentedInfoService[0];

        public abstract Task<RuleResult> ExecuteRuleAsync(int? tenantId, long personId, Rule rule);

        public abstract Task<NameValue[]> GetDataSetColumnValueOptions(int? tenantId, string dataSetName, string columnName);

        public abstract Task<DataSet[]> GetDataSetsAsync(int? tenantId);

        public Task<DataSet[]> GetDataSetsAsync()
        {
            return GetDataSetsAsync(AbpSession.TenantId);
        }

        /// <summary>
        /// The service's data sets for the tenant searched, when its kind of information is the one searched.
        /// </summary>
        public async Task<DataSet[]> GetLookupDataSets(SearchCriteria criteria)
        {
            if (criteria.InfoKind != Name)
            {
                return new DataSet[0];
            }

            var dataSets = await GetDataSetsAsync(criteria.TenantId);
            foreach (var dataSet in dataSets)
            {
                dataSet.Service = Name;
            }

            return dataSets;
        }

        public Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName)
        {
            return GetDataSetColumnValueOptions(AbpSession.TenantId, dataSetName, dataSetColumnName);
        }

        /// <summary>
        /// The columns of these data sets are not built in steps: their options are those of the first step.
        /// </summary>
        public async Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName, int step, string[] selectedValues)
        {
            return step == 0 ? await GetOptionsAsync(dataSetName, dataSetColumnName) : new NameValue[0];
        }
    }
}
