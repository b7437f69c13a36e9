using Abp.Domain.Repositories;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public interface ISubscriptionPaymentRepository : IRepository<SubscriptionPayment, long>
    {
    }
}
