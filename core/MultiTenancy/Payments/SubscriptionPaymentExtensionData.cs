using Abp.Domain.Entities;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    /// <summary>
    /// A gateway's own data about a payment (its session, subscription, payment method), one key a row.
    /// </summary>
    public class SubscriptionPaymentExtensionData : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long SubscriptionPaymentId { get; set; }

        public virtual string Key { get; set; }

        public virtual string Value { get; set; }
    }
}
