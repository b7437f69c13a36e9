/*
 * Persistence entity for a country in the geographic parameters. FullAuditedEntity adds creation,
 * modification and soft-delete audit fields. IMayHaveTenant lets a row belong to one tenant or,
 * with a null TenantId, to the host.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Parameterization.Geo
{
    public class Country : FullAuditedEntity<long>, IMayHaveTenant
    {
        public Country()
        {
            // New countries start active. This flag is a separate column from the inherited
            // soft-delete flag.
            IsActive = true;
        }

        public virtual int? TenantId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual string SubCode { get; set; }

        public virtual bool IsInternational { get; set; }

        public virtual int IvaRegion { get; set; }

        public virtual string Region { get; set; }

        public virtual bool IvaCondition { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual string FlagCode { get; set; }

        public virtual long? DescriptiveId { get; set; }
    }
}
