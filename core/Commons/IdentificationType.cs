using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Commons
{
    public class IdentificationType : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual int IdentificationTypeInt { get; set; }

        public virtual bool IdentificationTypeSetupMandatory { get; set; }

        public virtual bool ItBelongsToDynamicTabPerson { get; set; }
    }
}
