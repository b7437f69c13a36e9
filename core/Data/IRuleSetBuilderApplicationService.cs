/*
 * Declares the application service a rule-set builder reads its choices from: data sets, the value
 * options of a data set column, step-by-step build options given the values already selected, and
 * value providers with their options.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services;
using Peltafen.Compliance.Data.Dtos;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.Data
{
    public interface IRuleSetBuilderApplicationService : IApplicationService
    {
        Task<NameValue[]> GetDataSetColumnBuildStepOptions(string serviceName, string dataSetName, string dataSetColumnName, int step, string[] selectedValues);

        Task<NameValue[]> GetDataSetColumnValueOptions(string serviceName, string dataSetName, string dataSetColumnName);

        Task<DataSet[]> GetDataSets(GetDataSetsInput input);

        Task<NameValue[]> GetValueProviderOptions(string providerName);

        Task<NameValue[]> GetValueProviders();
    }
}
