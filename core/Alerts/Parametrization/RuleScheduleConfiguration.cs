/*
 * Tenant-bound, fully audited schedule entity that groups rule configurations, with its execution
 * mode, its enabled or paused status and a record of its last run. Execution is an unmapped alias
 * of ExecutionType, so both names read and write one stored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Alerts.Parametrization
{
    /// <summary>
    /// When the alert generation of its rule configurations runs: Schedule is "minute hour day-of-month month
    /// day-of-week" (each a number or *); JobId names its recurring job.
    /// </summary>
    public class RuleScheduleConfiguration : FullAuditedEntity<long>, IMustHaveTenant
    {
        /// <summary>
        /// Parameterless constructor for mappers and persistence. The other constructor sets only
        /// the descriptive fields, which leaves Status at Enabled, the enum's zero value.
        /// </summary>
        public RuleScheduleConfiguration()
        {
        }

        public RuleScheduleConfiguration(string name, string description, string schedule, ExecutionOptions executionType)
        {
            Name = name;
            Description = description;
            Schedule = schedule;
            ExecutionType = executionType;
        }

        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string Schedule { get; set; }

        public virtual ExecutionOptions ExecutionType { get; set; }

        [NotMapped]
        public ExecutionOptions Execution
        {
            get => ExecutionType;
            set => ExecutionType = value;
        }

        public virtual StatusOptions Status { get; set; }

        public virtual string JobId { get; set; }

        public virtual DateTime? LastRun { get; set; }

        /// <summary>
        /// Not nullable, so it reads 0 until a run sets it.
        /// </summary>
        public virtual long LastRunByUser { get; set; }

        public virtual ICollection<RuleConfiguration> RuleConfigurations { get; set; } = new List<RuleConfiguration>();
    }

    /// <summary>
    /// The explicit values 0 and 1 fix the number stored for each option.
    /// </summary>
    public enum ExecutionOptions
    {
        OneByOne = 0,
        AllAtOnce = 1
    }

    public enum StatusOptions
    {
        Enabled = 0,
        Paused = 1
    }
}
