using Abp.Dependency;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    public static class LoadAssessmentsInputExtensions
    {
        /// <summary>
        /// Evaluates the entity by the matrix now, on the current unit of work, where the assessment is kept; the
        /// assessment given stands when none results.
        /// </summary>
        public static RiskAssessment Compute(this LoadAssessmentsInput input, long id, MatrixConfiguration matrix, RiskAssessment assessment)
        {
            using (var service = IocManager.Instance.ResolveAsDisposable<RiskAssessmentService>())
            {
                return service.Object.ExecuteRiskEvaluation(service.Object.CreateContext(), matrix, id) ?? assessment;
            }
        }
    }
}
