using Abp.Domain.Entities;

namespace Peltafen.Compliance.Pyc.Core
{
    /// <summary>
    /// A chapter of a group of the document tree; the document types hang under it.
    /// </summary>
    public class PycChapter : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PycGroupId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual int Number { get; set; }
    }
}
