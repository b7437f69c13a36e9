/*
 * Entity with a string key, stored in the TaskStatus table, that may belong to a tenant.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// One execution of an agent task: its state, progress and times.
    /// </summary>
    [Table("TaskStatus")]
    public class TaskStatus : Entity<string>, IMayHaveTenant
    {
        /// <summary>
        /// Null means the record belongs to no tenant, as IMayHaveTenant allows.
        /// </summary>
        public int? TenantId { get; set; }

        public int TaskId { get; set; }

        public string TaskName { get; set; }

        public string FriendlyName { get; set; }

        public string JobId { get; set; }

        public long User { get; set; }

        /// <summary>
        /// This is held as text, not as the TaskState enum, so any string can be stored here and
        /// must be matched as text.
        /// </summary>
        public string TaskState { get; set; }

        public string StatusText { get; set; }

        public int Percentage { get; set; }

        public int Total { get; set; }

        public bool Cancellable { get; set; }

        public bool CancellationRequested { get; set; }

        public int ConcurrentLimit { get; set; }

        public bool ConcurrentLimitReached { get; set; }

        public bool? HostExecution { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public DateTime? AbortTime { get; set; }

        public long DurationMS { get; set; }

        public DateTime? LastModificationTime { get; set; }

        public long? LastModifierUserId { get; set; }
    }
}
