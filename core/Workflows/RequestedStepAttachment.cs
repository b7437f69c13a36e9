using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// An attachment a step asks for; its jobs ask for it too.
    /// </summary>
    public class RequestedStepAttachment : Entity<long>
    {
        public virtual string StepId { get; set; }

        public virtual long AttachmentTypeId { get; set; }

        public virtual AttachmentType AttachmentType { get; set; }

        public virtual bool Required { get; set; }
    }
}
