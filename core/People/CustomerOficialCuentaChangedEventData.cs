using System;
using Abp.Events.Bus;
using Abp.Timing;
using Peltafen.Compliance.People.Customers;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// A change of the account officer (oficial de cuenta) of a customer, in force from NovedadTime.
    /// </summary>
    public class OficialCuentaChangeEditInput
    {
        public int TenantId { get; set; }

        public CustomerDto Customer { get; set; }

        public long? OficialCuentaUserId { get; set; }

        public long? PreviousOficialCuentaUserId { get; set; }

        public DateTime? NovedadTime { get; set; }
    }

    public class CustomerOficialCuentaChangedEventData : EventData
    {
        public CustomerOficialCuentaChangedEventData(int tenantId, OficialCuentaChangeEditInput input)
        {
            TenantId = tenantId;
            Input = input;
            OfficialNewOrActuallyModified = input.PreviousOficialCuentaUserId == null || input.PreviousOficialCuentaUserId != input.OficialCuentaUserId;
            LastKnownModification = Clock.Now;
            NovedadTime = input.NovedadTime ?? DateTime.MinValue;
        }

        public int TenantId { get; }

        public OficialCuentaChangeEditInput Input { get; }

        /// <summary>
        /// The officer is new to the customer or another than the previous one.
        /// </summary>
        public bool OfficialNewOrActuallyModified { get; }

        /// <summary>
        /// When the change is in force; without one, it is the officer in force.
        /// </summary>
        public DateTime NovedadTime { get; }

        public DateTime LastKnownModification { get; }
    }
}
