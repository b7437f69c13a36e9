using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// Offers the data sets of one area to the rule builder and the values their columns can take.
    /// </summary>
    public interface ISegmentedInfoService
    {
        Task<DataSet[]> GetDataSetsAsync();

        Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName);

        /// <summary>
        /// The options of one step of a column built in steps, given the values chosen in the steps before it.
        /// </summary>
        Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName, int step, string[] selectedValues);
    }
}
