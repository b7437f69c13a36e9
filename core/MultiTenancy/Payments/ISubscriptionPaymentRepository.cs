using System.Threading.Tasks;
using Abp.Domain.Repositories;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public interface ISubscriptionPaymentRepository : IRepository<SubscriptionPayment, long>
    {
        /// <summary>
        /// The tenant's latest completed payment, of the given gateway and recurrence when they are given.
        /// </summary>
        Task<SubscriptionPayment> GetLastCompletedPaymentOrDefaultAsync(int tenantId, SubscriptionPaymentGatewayType? gateway, bool? isRecurring);
    }
}
