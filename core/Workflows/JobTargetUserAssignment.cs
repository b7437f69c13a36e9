using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A user a forwarded job is also assigned to.
    /// </summary>
    public class JobTargetUserAssignment : Entity<long>
    {
        public virtual long JobId { get; set; }

        public virtual Job Job { get; set; }

        public virtual long UserId { get; set; }
    }
}
