using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A kind of case file; its numbers run from 1 to MaxNumber.
    /// </summary>
    public class FileType : Entity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual int MaxNumber { get; set; }
    }
}
