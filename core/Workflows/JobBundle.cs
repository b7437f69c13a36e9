using System;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job bundling others (BundleId is the bundle it belongs to, none for a top-level bundle).
    /// </summary>
    public class JobBundle : Job
    {
        public virtual long? BundleId { get; set; }

        public virtual string RecordedBatchId { get; set; }

        /// <summary>
        /// Records the bundle as closed in the given batch.
        /// </summary>
        public virtual void PersistRecorded(string batchId)
        {
            RecordedBatchId = batchId;
            Status = JobStatus.Finalized;
            CompletedAt = DateUtils.GetCurrentBrazilTime();
        }
    }
}
