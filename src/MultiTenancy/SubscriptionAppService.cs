/*
 * Lets the current tenant switch its recurring payments off or on by raising an event that carries
 * the tenant id and its current edition id. Handlers elsewhere act on that event. Both methods
 * scope the current unit of work to the session's tenant, load that tenant, and fail with a
 * user-facing error when the tenant has no edition.
 */
using Abp.Runtime.Session;
using Abp.UI;
using System;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.Events.Bus;
using Castle.Core.Internal;

namespace Peltafen.Compliance.MultiTenancy
{
    public partial class SubscriptionAppService : ComplianceAppServiceBase, ISubscriptionAppService
    {
        /// <summary>
        /// Filled by property injection; both methods publish through it.
        /// </summary>
        public IEventBus EventBus { get; set; }

        public async Task DisableRecurringPayments()
        {
            // GetTenantId needs a tenant in the session, so host-level callers cannot use these
            // methods; the using block keeps tenant-scoped queries on that tenant until the event
            // is raised.
            using (_unitOfWorkManager.Current.SetTenantId(AbpSession.GetTenantId()))
            {
                var tenant = await TenantManager.GetByIdAsync(AbpSession.GetTenantId());

                // Without an edition there is no EditionId for the event to carry, so the call
                // fails instead of raising it.
                if (tenant.EditionId != null)
                {
                    EventBus.Trigger(new RecurringPaymentsDisabledEventData
                    {
                        TenantId = tenant.Id,
                        EditionId = tenant.EditionId.Value
                    });
                }
                else
                {
                    throw new UserFriendlyException("no payment available for disable");
                }
            }
        }

        public async Task EnableRecurringPayments()
        {
            using (_unitOfWorkManager.Current.SetTenantId(AbpSession.GetTenantId()))
            {
                var tenant = await TenantManager.GetByIdAsync(AbpSession.GetTenantId());

                if (tenant.EditionId != null)
                {
                    EventBus.Trigger(new RecurringPaymentsEnabledEventData
                    {
                        TenantId = tenant.Id,
                        EditionId = tenant.EditionId.Value
                    });
                }
                else
                {
                    throw new UserFriendlyException("no payment available for enable");
                }
            }
        }
    }
}
