/*
 * Declares the risk matrix application service. It covers creating, editing, deleting and
 * recovering matrix configurations and assessment batch configurations, and reading the data sets
 * and option lists that matrix concepts are built from. It also covers launching assessment jobs
 * and loading a customer's or supplier's assessments. Every call is asynchronous, and the
 * single-record calls take an EntityDto<long> id.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    public interface IRiskMatrixApplicationService : IApplicationService
    {
        Task CreateOrUpdateMatrix(MatrixConfigurationEditInput input);

        Task DeleteMatrix(EntityDto<long> input);

        Task RecoverMatrix(EntityDto<long> input);

        Task<MatrixConfigurationEditDto> GetMatrixForEdit(EntityDto<long> input);

        /// <summary>
        /// Paged, sorted and filtered by name; the input can also ask for deleted matrices to be
        /// included.
        /// </summary>
        Task<FullPagedResultDto<MatrixConfigurationDto>> GetMatrixForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input);

        Task<MatrixConfigurationDto[]> GetMatrixForSelect(string target);

        Task<DataSet[]> GetDataSets(RiskMatrixDataSetRequestInput input);

        /// <summary>
        /// Options are narrowed in steps: by service, then data set, then column name.
        /// </summary>
        Task<NameValue[]> GetDataSetColumnValueOptions(string serviceName, string dataSetName, string dataSetColumnName);

        Task<FunctionIgrMapOptionDescriptor[]> GetFunctionIgrMapOptions(string functionName);

        /// <summary>
        /// The input names a function, one of its parameters and a key.
        /// </summary>
        Task<NameValue[]> GetParameterOptions(GetParameterOptionsInput input);

        Task CreateOrUpdateRiskAssessmentBatchConfig(RiskAssessmentBatchConfigEditInput input);

        Task DeleteRiskAssessmentBatchConfig(EntityDto<long> input);

        Task RecoverRiskAssessmentBatchConfig(EntityDto<long> input);

        Task<RiskAssessmentBatchConfigEditDto> GetRiskAssessmentBatchConfigForEdit(EntityDto<long> input);

        Task<FullPagedResultDto<RiskAssessmentBatchConfigDto>> GetRiskAssessmentBatchConfigForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input);

        Task LaunchRiskAssessmentJob(EntityDto<long> input);

        /// <summary>
        /// Customers and suppliers are looked up by their own ids, and both give the same details
        /// type.
        /// </summary>
        Task<RiskAssessmentDetailsDto> GetRiskAssessmentDetailsForCustomer(long customerId);

        Task<RiskAssessmentDetailsDto> GetRiskAssessmentDetailsForSupplier(long supplierId);

        /// <summary>
        /// Loads assessments for one matrix and a set of entity ids.
        /// </summary>
        Task<LoadAssessmensOutput> LoadAssessments(LoadAssessmentsInput input);

        /// <summary>
        /// Keyed by an assessment id rather than by a customer or supplier.
        /// </summary>
        Task<RiskAssessmentDto[]> LoadPrevAssessments(long riskAssessmentId);
    }
}
