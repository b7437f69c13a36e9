namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job sent back to the step of the job before it: from the inbox its JobId; for the engine the
    /// instance, the job and the user who gets it.
    /// </summary>
    public class BackStep
    {
        public long JobId { get; set; }

        public string InstanceId { get; set; }

        public long FromJobId { get; set; }

        public string JobCode { get; set; }

        public long? TargetUserId { get; set; }

        public bool ForDistribution { get; set; }
    }
}
