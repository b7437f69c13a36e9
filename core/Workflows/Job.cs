/*
 * Abstract, tenant-scoped entity with a long key, from which concrete job kinds derive. Each job
 * can point back to the job before it through PreviousId, so the jobs of one instance form a
 * chain. It carries its own CanRevert, CanForward and CanPoponed flags, named as on Step, and it
 * keeps the name of the unit and the description of the step it came from as plain text. Creation
 * time and creator are stamped through ABP's IHasCreationTime and ICreationAudited.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Organizations;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The work of one step in a workflow instance: the engine makes it, the inboxes show and move it.
    /// </summary>
    public abstract class Job : Entity<long>, IMustHaveTenant, IHasCreationTime, ICreationAudited
    {
        public virtual int TenantId { get; set; }

        public virtual string Code { get; set; }

        public virtual string UsesCode { get; set; }

        public virtual string UsesDescription { get; set; }

        public virtual string Description { get; set; }

        /// <summary>
        /// Null for a job with no predecessor; otherwise the id of the job this one follows.
        /// </summary>
        public virtual long? PreviousId { get; set; }

        public virtual Job Previous { get; set; }

        public virtual string WorkflowInstanceID { get; set; }

        public virtual WorkflowInstance WorkflowInstance { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual string StepId { get; set; }

        public virtual Step Step { get; set; }

        public virtual long? AttachmentId { get; set; }

        public virtual FileAttachment Attachment { get; set; }

        public virtual long? OrganizationUnitId { get; set; }

        public virtual OrganizationUnit OrganizationUnit { get; set; }

        public virtual bool IsNotificationNeeded { get; set; }

        public virtual bool CanRevert { get; set; }

        public virtual bool CanForward { get; set; }

        public virtual bool CanPoponed { get; set; }

        public virtual DateTime? ExpectedToBeCompletedOn { get; set; }

        public virtual DateTime? ReceptionDate { get; set; }

        public virtual DateTime? CompletedAt { get; set; }

        /// <summary>
        /// New jobs start as Received unless set otherwise; because JobStatus is a flags enum,
        /// states can be combined in this one value.
        /// </summary>
        public virtual JobStatus Status { get; set; } = JobStatus.Received;

        public virtual PriorityType Priority { get; set; }

        public virtual int? PosponeDaysNumberToExpire { get; set; }

        public virtual DateTime? PostponedUntil { get; set; }

        public virtual long? AssignedTo { get; set; }

        public virtual User Assignee { get; set; }

        /// <summary>
        /// The assignee's name is stored next to AssignedTo as a separate column, so each of the
        /// two must be set on its own.
        /// </summary>
        public virtual string AssignedToUserName { get; set; }

        public virtual long? FromOrganizationUnitId { get; set; }

        public virtual string FromOrganizationUnitName { get; set; }

        public virtual string FromStepDescription { get; set; }

        public virtual long? DistributingProcedureAcknowledgingId { get; set; }

        public virtual DistributingProcedure DistributingProcedureAcknowledging { get; set; }

        /// <summary>
        /// ABP fills this on insert because the class implements IHasCreationTime.
        /// </summary>
        public virtual DateTime CreationTime { get; set; }

        public virtual long? CreationUserId { get; set; }

        /// <summary>
        /// Implemented explicitly, so ABP's creation auditing writes the creator into
        /// CreationUserId; this member is reachable only through ICreationAudited, while code
        /// holding a Job uses CreationUserId.
        /// </summary>
        long? ICreationAudited.CreatorUserId
        {
            get => CreationUserId;
            set => CreationUserId = value;
        }
    }
}
