using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A document definition sent to the users of a level.
    /// </summary>
    public class DocumentDistributionLevel : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentDefinitionId { get; set; }

        public virtual long LevelId { get; set; }
    }

    /// <summary>
    /// A document definition sent to the users of an organization unit.
    /// </summary>
    public class DocumentDistributionOu : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentDefinitionId { get; set; }

        public virtual long OuId { get; set; }
    }
}
