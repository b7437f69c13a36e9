using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.People.DueDilligence
{
    /// <summary>
    /// A step of a due diligence: who approved it or left it waiting, when, in which order, and why.
    /// </summary>
    public class DueDilligenceProcessStep : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DueDilligenceProcessId { get; set; }

        public virtual DateTimeOffset Time { get; set; }

        public virtual DueDilligenceStepState State { get; set; }

        public virtual long ApproverUserId { get; set; }

        public virtual int Sequence { get; set; }

        public virtual string Observations { get; set; }
    }
}
