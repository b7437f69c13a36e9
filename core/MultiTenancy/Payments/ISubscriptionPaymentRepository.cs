using System;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Editions;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public interface ISubscriptionPaymentRepository : IRepository<SubscriptionPayment, long>
    {
        /// <summary>
        /// The tenant's latest completed payment, of the given gateway and recurrence when they are given.
        /// </summary>
        Task<SubscriptionPayment> GetLastCompletedPaymentOrDefaultAsync(int tenantId, SubscriptionPaymentGatewayType? gateway, bool? isRecurring);

        /// <summary>
        /// The time the tenant's latest completed payment pays for, from its creation; zero when none is.
        /// </summary>
        Task<TimeSpan> GetPaymentTimeSpanAsync(int tenantId);

        /// <summary>
        /// The edition of the tenant's latest upgrade paid and not yet completed, or null.
        /// </summary>
        Task<int?> GetWaitingUpgradePaymentEditionId(int tenantId);

        /// <summary>
        /// The months that upgrade pays for, 0 when there is none.
        /// </summary>
        Task<int> GetWaitingUpgradePaymentEditionPeriod(int tenantId);

        Task<SubscribableEdition> GetEditionByIdAsync(int editionId);
    }
}
