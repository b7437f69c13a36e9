using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A kind of attachment a step can ask for.
    /// </summary>
    public class AttachmentType : Entity<long>
    {
        public virtual string Name { get; set; }
    }
}
