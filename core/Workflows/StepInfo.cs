/*
 * Full read model of a step. It carries every entity field except the responsible user and the
 * choices, including the tenant, attachment source, content status and the expiration ints. It
 * adds a list of WorkflowDefinitionOUInfo units and the requested attachments as
 * StepAttachmentInfo.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Workflows
{
    public class StepInfo
    {
        public string Id { get; set; }

        public int TenantId { get; set; }

        public string Code { get; set; }

        public string Code2 { get; set; }

        public string Description { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public long OrganizationUnitId { get; set; }

        public bool IsInitialStep { get; set; }

        /// <summary>
        /// Nullable here although the entity's Type is not, so a StepInfo can leave the type
        /// unknown.
        /// </summary>
        public StepType? Type { get; set; }

        public long? AssigneeID { get; set; }

        /// <summary>
        /// JsonIgnore keeps the User entity out of System.Text.Json output, while AssigneeID is
        /// still written.
        /// </summary>
        [JsonIgnore]
        public User Assignee { get; set; }

        public long? AssociatedAttachmentSourceID { get; set; }

        /// <summary>
        /// These two are entity types without JsonIgnore, so they serialize as they are.
        /// </summary>
        public AttachmentType AssociatedAttachmentSource { get; set; }

        public long? AssociatedContentStatusID { get; set; }

        public ContentStatus AssociatedContentStatus { get; set; }

        public bool GenerateAttachmentNumber { get; set; }

        public int AttachmentMaxNumberGen { get; set; }

        public bool CanRevert { get; set; }

        public bool CanForward { get; set; }

        public bool CanPoponed { get; set; }

        public bool Expirable { get; set; }

        public bool ClosesFileOnCompletion { get; set; }

        public bool IsEditable { get; set; }

        public int DaysNumberToExpire { get; set; }

        public string ExpirationMessage { get; set; }

        public int ExpirationFlags { get; set; }

        public int ExpirationTimeUnit { get; set; }

        public int StartExpirationOn { get; set; }

        public int PosponeToConfig { get; set; }

        public int? PosponeDaysNumberToExpire { get; set; }

        /// <summary>
        /// Both lists start empty, so a StepInfo with no units or attachments serializes empty
        /// arrays rather than null.
        /// </summary>
        public List<WorkflowDefinitionOUInfo> OrganizationUnits { get; set; } = new List<WorkflowDefinitionOUInfo>();

        public List<StepAttachmentInfo> RequestedStepAttachments { get; set; } = new List<StepAttachmentInfo>();
    }
}
