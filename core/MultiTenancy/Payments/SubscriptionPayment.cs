using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class SubscriptionPayment : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }
    }
}
