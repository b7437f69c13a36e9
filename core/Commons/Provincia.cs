/*
 * Province entity under a country: PaisId holds the foreign key and Pais is the navigation to that
 * same row.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Commons
{
    public class Provincia : FullAuditedEntity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string ProvinciaName { get; set; }

        public virtual long PaisId { get; set; }

        public virtual Pais Pais { get; set; }

        public virtual bool IsActive { get; set; }
    }
}
