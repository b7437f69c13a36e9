/*
 * Country entity with a name and active flag, soft-deletable and long-keyed; a null TenantId marks
 * a host-held row.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Commons
{
    public class Pais : FullAuditedEntity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string PaisName { get; set; }

        public virtual bool IsActive { get; set; }
    }
}
