using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.RiskMatrix.Operational
{
    /// <summary>
    /// A run of a batch evaluation configuration: how long it took, how many entities it evaluated, or why it failed.
    /// </summary>
    [Table("RiskAssessmentBatchHistories")]
    public class RiskAssessmentBatchHistory : CreationAuditedEntity<long>, IMustHaveTenant, IDisposable
    {
        public virtual int TenantId { get; set; }

        public virtual long ConfigurationId { get; set; }

        public virtual string Arguments { get; set; }

        public virtual TimeSpan Duration { get; set; }

        public virtual bool Succeeded { get; set; }

        public virtual int Evaluated { get; set; }

        public virtual string Message { get; set; }

        [Column("Peformance")]
        public virtual string PeformanceData { get; set; }

        [NotMapped]
        public object Peformance
        {
            get => PeformanceData;
            set => PeformanceData = value?.ToJson();
        }

        public void Success(TimeSpan duration, int evaluated)
        {
            Succeeded = true;
            Duration = duration;
            Evaluated = evaluated;
        }

        public void Fail(string message, TimeSpan duration)
        {
            Succeeded = false;
            Message = message;
            Duration = duration;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A launched batch evaluation of a configuration, until its run has finished; the agent it runs on.
    /// </summary>
    [Table("RiskAssessmentBatchJobs")]
    public class RiskAssessmentBatchJob : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long ConfigurationId { get; set; }

        public virtual string Agent { get; set; }

        public virtual bool Finished { get; set; }

        public virtual DateTime? FinishTime { get; set; }
    }
}
