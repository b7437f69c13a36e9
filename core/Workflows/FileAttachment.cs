using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A file attached to a case file (its instance) and handed from job to job.
    /// </summary>
    public class FileAttachment : Entity<long>
    {
        public virtual string Code { get; set; }

        public virtual string FileName { get; set; }

        public virtual byte[] Content { get; set; }

        public virtual string WorkflowInstanceId { get; set; }
    }
}
