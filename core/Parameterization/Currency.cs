/*
 * Currency row with an IsBase flag. It has no TenantId, so its rows are shared across tenants.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Parameterization
{
    public class Currency : Entity<long>
    {
        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual string Symbol { get; set; }

        public virtual bool IsBase { get; set; }
    }
}
