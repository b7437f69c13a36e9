/*
 * Event bus payloads for recurring payments being disabled or enabled, each carrying tenant and
 * edition ids.
 */
using Abp.Events.Bus;

namespace Peltafen.Compliance.MultiTenancy
{
    public class RecurringPaymentsDisabledEventData : EventData
    {
        public int TenantId { get; set; }

        public int EditionId { get; set; }
    }

    public class RecurringPaymentsEnabledEventData : EventData
    {
        public int TenantId { get; set; }

        public int EditionId { get; set; }
    }
}
