/*
 * Tenant-scoped entity with a Guid-string key for one run of a definition. It holds its priority,
 * notes, expiration data, event type, creator, attachment number and status, plus the attachments
 * and jobs made for it.
 */
using System;
using System.Collections.Generic;
using Abp.Domain.Entities;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A started workflow (a case file): WorkflowCode is its file code, the jobs its way through the steps.
    /// </summary>
    public class WorkflowInstance : Entity<string>, IMustHaveTenant
    {
        public WorkflowInstance()
        {
            // The key exists from construction, so jobs can take it as their WorkflowInstanceID
            // before the instance is saved.
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual string WorkflowCode { get; set; }

        public virtual string Description { get; set; }

        public virtual string TraversedPath { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual WorkflowDefinition WorkflowDefinition { get; set; }

        public virtual PriorityType Priority { get; set; }

        public virtual string Notes { get; set; }

        public virtual DateTime? ExpirationDate { get; set; }

        public virtual string ExpirationObservation { get; set; }

        /// <summary>
        /// A plain nullable int, with no enum to bound its values.
        /// </summary>
        public virtual int? ExpirationType { get; set; }

        public virtual string EventTypeId { get; set; }

        public virtual EventType EventType { get; set; }

        /// <summary>
        /// Not nullable, so every instance has a creator id, and 0 if none was ever set.
        /// </summary>
        public virtual long CreatorId { get; set; }

        public virtual User Creator { get; set; }

        public virtual string AttachmentNumber { get; set; }

        public virtual WorkflowInstanceStatus Status { get; set; }

        public virtual DateTime? CompletedAt { get; set; }

        /// <summary>
        /// Both collections start empty, so attachments and jobs can be added to a new instance
        /// without null checks.
        /// </summary>
        public virtual ICollection<FileAttachment> Attachments { get; set; } = new List<FileAttachment>();

        public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
    }
}
