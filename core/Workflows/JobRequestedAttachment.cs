using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// An attachment a job asks for, as its step does.
    /// </summary>
    public class JobRequestedAttachment : Entity<long>
    {
        public virtual long? AttachmentId { get; set; }

        public virtual FileAttachment Attachment { get; set; }

        public virtual long? AttachmentTypeId { get; set; }

        public virtual AttachmentType AttachmentType { get; set; }

        public virtual long JobId { get; set; }

        public virtual Job Job { get; set; }

        public virtual bool Required { get; set; }
    }
}
