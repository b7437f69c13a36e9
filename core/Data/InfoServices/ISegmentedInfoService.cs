using System.Collections.Generic;
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// Offers the data sets of one area to the rule builder and the risk matrices, and the values their columns can
    /// take.
    /// </summary>
    public interface ISegmentedInfoService
    {
        /// <summary>
        /// The name the risk matrices know the service and its data sets by.
        /// </summary>
        string Name => GetType().Name;

        Task<DataSet[]> GetDataSetsAsync();

        Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName);

        /// <summary>
        /// The options of one step of a column built in steps, given the values chosen in the steps before it.
        /// </summary>
        Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName, int step, string[] selectedValues);

        Task<NameValue[]> GetDataSetColumnValueOptions(string dataSetName, string dataSetColumnName)
        {
            return GetOptionsAsync(dataSetName, dataSetColumnName);
        }

        /// <summary>
        /// The data sets of the kind of information searched (Person, Company, ...) that the service offers.
        /// </summary>
        Task<DataSet[]> GetLookupDataSets(SearchCriteria criteria)
        {
            return Task.FromResult(new DataSet[0]);
        }

        bool ShowDataSet(ShowDataSetInput input)
        {
            return true;
        }

        /// <summary>
        /// An assessment of the entity is about to be computed from the service's data.
        /// </summary>
        void OnLoadAssessment(string targetEntity, int tenantId, long entityId)
        {
        }

        /// <summary>
        /// A service that has evaluated a rule on one subject (IdRelation) stands for that result segment: whether
        /// the rule held on its data, the version of the query it ran, and the segments it found.
        /// </summary>
        int QueryVersionNumber => 0;

        bool IsValid => false;

        long IdRelation => 0;

        IEnumerable<ISegmentedInfoService> ResultSegment => new ISegmentedInfoService[0];
    }
}
