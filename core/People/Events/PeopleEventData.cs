/*
 * Event payloads for the ABP event bus: a customer changed, a customer was created, a supplier was
 * created. Each carries the tenant id explicitly and is read-only after construction.
 */
using Abp.Events.Bus;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.People.Events
{
    /// <summary>
    /// A customer changed: how it was (Old) and how it is now (New).
    /// </summary>
    public class CustomerChangedEventData : EventData
    {
        /// <summary>
        /// Old and New are two CustomerDto snapshots, so handlers can compare them member by
        /// member. Either may be null, because the constructor does not check.
        /// </summary>
        public CustomerChangedEventData(int tenantId, CustomerDto old, CustomerDto @new)
        {
            TenantId = tenantId;
            Old = old;
            New = @new;
        }

        public int TenantId { get; }

        public CustomerDto Old { get; }

        public CustomerDto New { get; }
    }

    public class CustomerCreatedEventData : EventData
    {
        /// <summary>
        /// Carries the edit input rather than the stored entity or a CustomerDto.
        /// </summary>
        public CustomerCreatedEventData(int tenantId, CustomerEditInput customer)
        {
            TenantId = tenantId;
            Customer = customer;
        }

        public int TenantId { get; }

        public CustomerEditInput Customer { get; }
    }

    public class SupplierCreatedEventData : EventData
    {
        public SupplierCreatedEventData(int tenantId, SupplierEditInput supplier)
        {
            TenantId = tenantId;
            Supplier = supplier;
        }

        public int TenantId { get; }

        public SupplierEditInput Supplier { get; }
    }
}
