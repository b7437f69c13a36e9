using Abp.Domain.Entities;

namespace Peltafen.Compliance.OrganizationUnitEx
{
    /// <summary>
    /// A step of a hierarchy of organization units. Levels with the same ParentId form one group,
    /// numbered by Level from 0.
    /// </summary>
    public class Level : LevelBase, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual string Valor { get; set; }

        public virtual string ValorDesCta { get; set; }

        public virtual string ValorDescLg { get; set; }
    }
}
