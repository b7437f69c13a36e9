using System.Collections.Generic;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job sent on: from the inbox its JobId and the chosen ChoiceTargetId; for the engine the
    /// instance, the job, the target step (ChoiceId, its id or code), the unit and the users.
    /// </summary>
    public class ForwardWorkflow
    {
        public long JobId { get; set; }

        public string ChoiceTargetId { get; set; }

        public string InstanceId { get; set; }

        public long FromJobId { get; set; }

        public string ChoiceId { get; set; }

        public long OrganizationUnitId { get; set; }

        public long? TargetUserId { get; set; }

        public bool ForDistribution { get; set; }

        public List<ForwardAssignment> Assignments { get; set; }
    }
}
