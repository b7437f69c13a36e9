/*
 * Creates and updates risk matrices and the batch configurations of risk assessments. A matrix is
 * mapped from input and validated by RiskAssessmentService. Its function concepts are then
 * rewritten into RiskMatrixConceptFunctions under the matrix's Id. A batch configuration is saved
 * and, when recurrent, scheduled as a job with RiskAssessmentJobLauncher for the current user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Session;
using Abp.UI;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskMatrixApplicationService
    {
        public RiskAssessmentService RiskAssessmentService { get; set; }

        /// <summary>
        /// A valid matrix is kept, with the functions its concepts use.
        /// </summary>
        private async Task createMatrix(int tenantId, MatrixConfigurationEditInput input)
        {
            var matrix = ObjectMapper.Map<MatrixConfiguration>(input);
            matrix.TenantId = tenantId;
            // Validation runs before any write, so an invalid matrix is neither inserted nor left
            // with rewritten functions.
            Validate(matrix);

            // The insert must come first, because SaveFunctionsAsync keys its rows by matrix.Id,
            // which is only known after it.
            await _matrixConfigurationRepository.InsertAndGetIdAsync(matrix);
            await SaveFunctionsAsync(matrix);
        }

        private async Task updateMatrix(int tenantId, MatrixConfigurationEditInput input)
        {
            var matrix = await _matrixConfigurationRepository.GetAsync(input.Id);
            ObjectMapper.Map(input, matrix);
            Validate(matrix);

            await SaveFunctionsAsync(matrix);
        }

        private void Validate(MatrixConfiguration matrix)
        {
            try
            {
                RiskAssessmentService.ValidateMatrixConfiguration(matrix);
            }
            catch (CalculationException exception)
            {
                // A CalculationException becomes a UserFriendlyException, so its message reaches
                // the user as is.
                throw new UserFriendlyException(exception.Message);
            }
        }

        private async Task SaveFunctionsAsync(MatrixConfiguration matrix)
        {
            var context = await _dbContextProvider.GetDbContextAsync();
            // Rows whose ConceptId equals the matrix Id are removed and rebuilt. The result is one
            // row for each function concept, and a matrix without function concepts ends with
            // none.
            context.RiskMatrixConceptFunctions.RemoveRange(context.RiskMatrixConceptFunctions.Where(f => f.ConceptId == matrix.Id));
            context.RiskMatrixConceptFunctions.AddRange(matrix.Concepts.OfType<FunctionConcept>().Select(concept => new RiskMatrixConceptFunction
            {
                TenantId = matrix.TenantId,
                ConceptId = matrix.Id,
                Name = concept.Function,
                Parameters = concept.FunctionParameters
            }));
        }

        /// <summary>
        /// A recurrent configuration is scheduled for its day of the month and hour.
        /// </summary>
        private async Task createRiskAssessmentBatchConfig(int tenantId, RiskAssessmentBatchConfigEditInput input)
        {
            var config = ObjectMapper.Map<RiskAssessmentBatchConfig>(input);
            config.TenantId = tenantId;
            // A new RecurringTaskId is drawn for every configuration created.
            config.RecurringTaskId = Guid.NewGuid();

            await _riskAssessmentBatchConfigRepository.InsertAndGetIdAsync(config);
            if (config.IsRecurrent)
            {
                RiskAssessmentJobLauncher.ScheduleJob(tenantId, AbpSession.GetUserId(), config);
            }
        }

        private async Task updateRiskAssessmentBatchConfig(int tenantId, RiskAssessmentBatchConfigEditInput input)
        {
            var config = await _riskAssessmentBatchConfigRepository.GetAsync(input.Id);
            // The old job is unscheduled with the stored values before the input is mapped, so a
            // changed schedule, or recurrence turned off, leaves no old job behind.
            if (config.IsRecurrent)
            {
                RiskAssessmentJobLauncher.UnscheduleJob(tenantId, config);
            }

            ObjectMapper.Map(input, config);
            // The job is rescheduled from the updated values, and only if the configuration is
            // still recurrent.
            if (config.IsRecurrent)
            {
                RiskAssessmentJobLauncher.ScheduleJob(tenantId, AbpSession.GetUserId(), config);
            }
        }

        private static bool IsSegmentWildcard(string segmentName)
        {
            return RiskAssessmentBatchConfig.IsSegmentWildcard(segmentName);
        }
    }
}
