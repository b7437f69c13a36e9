using Abp.Domain.Entities;

namespace Peltafen.Compliance.Pyc.Core
{
    /// <summary>
    /// A group of chapters of the document tree.
    /// </summary>
    public class PycGroup : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Code { get; set; }

        public virtual string Abbr { get; set; }

        public virtual int Number { get; set; }

        public virtual string NumberText { get; set; }
    }
}
