/*
 * Stored invoice record: Entity supplies an int Id, and PaymentId is a long, like the key of
 * SubscriptionPayment's repository.
 */
using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    public class Invoice : Entity
    {
        public virtual string InvoiceNo { get; set; }

        public virtual long PaymentId { get; set; }

        public virtual DateTime InvoiceDate { get; set; }

        public virtual decimal Pendingamount { get; set; }
    }
}
