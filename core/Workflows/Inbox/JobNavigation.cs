using System.Collections.Generic;

namespace Peltafen.Compliance.Workflows.Inbox
{
    /// <summary>
    /// The step of a job and the steps it can be sent to.
    /// </summary>
    public class JobNavigation
    {
        public StepInfo JobStepDefinition { get; set; }

        public List<StepInfo> TargetSteps { get; set; }
    }
}
