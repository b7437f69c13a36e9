/*
 * Repository for payment extension data with long keys; it adds no members.
 */
using Abp.Domain.Repositories;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public interface ISubscriptionPaymentExtensionDataRepository : IRepository<SubscriptionPaymentExtensionData, long>
    {
    }
}
