/*
 * Tenant-scoped workflow step entity with a Guid-string key, owned by a definition and tied to one
 * organization unit. It holds who works on it, a responsible user, and the attachment type and
 * content status that go with it. It also holds its revert, forward and postpone permissions, its
 * expiration settings, the attachments it requests, and the choices that lead out of it.
 */
using System;
using System.Collections.Generic;
using Abp.Domain.Entities;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A step of a definition, done in one of its organization units by a user (Type User, the assignee)
    /// or by the unit (Type Organization).
    /// </summary>
    public class Step : Entity<string>, IMustHaveTenant
    {
        public Step()
        {
            // A new step has its key as soon as it is built, so other rows can take its id before
            // it is saved.
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Code2 { get; set; }

        public virtual string Description { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual WorkflowDefinition WorkflowDefinition { get; set; }

        /// <summary>
        /// Not nullable, unlike the other foreign keys here, so every step has a unit id, and 0 if
        /// none was ever set.
        /// </summary>
        public virtual long OrganizationUnitId { get; set; }

        public virtual bool IsInitialStep { get; set; }

        public virtual StepType Type { get; set; }

        /// <summary>
        /// Nullable, so a step can leave the assignee unset.
        /// </summary>
        public virtual long? AssigneeID { get; set; }

        public virtual User Assignee { get; set; }

        public virtual long? ResponsibleId { get; set; }

        public virtual User Responsible { get; set; }

        public virtual long? AssociatedAttachmentSourceID { get; set; }

        public virtual AttachmentType AssociatedAttachmentSource { get; set; }

        public virtual long? AssociatedContentStatusID { get; set; }

        public virtual ContentStatus AssociatedContentStatus { get; set; }

        public virtual bool GenerateAttachmentNumber { get; set; }

        public virtual int AttachmentMaxNumberGen { get; set; }

        public virtual bool CanRevert { get; set; }

        public virtual bool CanForward { get; set; }

        public virtual bool CanPoponed { get; set; }

        public virtual bool Expirable { get; set; }

        public virtual bool ClosesFileOnCompletion { get; set; }

        public virtual bool IsEditable { get; set; }

        public virtual int DaysNumberToExpire { get; set; }

        public virtual string ExpirationMessage { get; set; }

        /// <summary>
        /// The expiration and postpone settings are plain ints rather than enums, so no set of
        /// allowed values is enforced here; each defaults to 0.
        /// </summary>
        public virtual int ExpirationFlags { get; set; }

        public virtual int ExpirationTimeUnit { get; set; }

        public virtual int StartExpirationOn { get; set; }

        public virtual int PosponeToConfig { get; set; }

        /// <summary>
        /// Nullable, so a postpone limit can be left unset, whereas DaysNumberToExpire always holds
        /// a number.
        /// </summary>
        public virtual int? PosponeDaysNumberToExpire { get; set; }

        /// <summary>
        /// Both collections start empty, so a new step can take attachments and choices without
        /// null checks.
        /// </summary>
        public virtual ICollection<RequestedStepAttachment> RequestedStepAttachments { get; set; } = new List<RequestedStepAttachment>();

        public virtual ICollection<Choice> Choices { get; set; } = new List<Choice>();
    }
}
