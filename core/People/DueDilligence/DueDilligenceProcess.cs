/*
 * Persistence entity for one due diligence, owned by a tenant. It records progress twice: in the
 * typed State and Result enums and in a plain int Status, which is not typed as
 * DueDilligenceProcessStatus here. Provider and CanceledByUser are optional navigations backed by
 * nullable ids. A cancellation is recorded as the canceling user plus CancelNotes.
 */
using System;
using Abp.Domain.Entities;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.People.DueDilligence
{
    /// <summary>
    /// The due diligence of a subject (of ProcessType, the one of id ProcessId): its steps, the one that approved it
    /// last, its state.
    /// </summary>
    public class DueDilligenceProcess : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual DueDilligenceProcessType ProcessType { get; set; }

        /// <summary>
        /// Which table this id points into depends on ProcessType, so there is no foreign key for
        /// it.
        /// </summary>
        public virtual long ProcessId { get; set; }

        public virtual DateTimeOffset StartTime { get; set; }

        public virtual DueDilligenceProcessState State { get; set; }

        public virtual long? CurrentStepId { get; set; }

        public virtual string Description { get; set; }

        public virtual DueDilligenceProcessResult Result { get; set; }

        public virtual long? ProviderId { get; set; }

        public virtual DueDilligenceProvider Provider { get; set; }

        public virtual int? RegisterSourceType { get; set; }

        public virtual int Status { get; set; }

        public virtual DateTime? RequestDate { get; set; }

        public virtual DateTime? StatusDate { get; set; }

        public virtual string RecordProject { get; set; }

        public virtual long? CanceledByUserId { get; set; }

        public virtual User CanceledByUser { get; set; }

        public virtual string CancelNotes { get; set; }
    }
}
