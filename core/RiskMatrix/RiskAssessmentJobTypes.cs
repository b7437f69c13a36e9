using System.Diagnostics;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    /// <summary>
    /// A batch evaluation to launch.
    /// </summary>
    public class JobRequest
    {
        public JobRequest(RiskAssessmentBatchConfig configuration)
        {
            Configuration = configuration;
        }

        public RiskAssessmentBatchConfig Configuration { get; }
    }

    public class RiskAssessmentBackgroundTask : ScheduledBackgroundTask
    {
    }

    /// <summary>
    /// The time an evaluation of an entity took.
    /// </summary>
    public class AbpZeroGenericLocalizableScope
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public object GetRegistry()
        {
            return new { ElapsedMilliseconds = _stopwatch.ElapsedMilliseconds };
        }
    }
}
