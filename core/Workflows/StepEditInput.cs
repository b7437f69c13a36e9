/*
 * Editable values of a step, for CreateOrUpdateStep. They are the fields of StepDto without
 * IsInitialStep and Choices, which the service contract sets through SetInitialStep and the choice
 * calls.
 */
namespace Peltafen.Compliance.Workflows
{
    public class StepEditInput
    {
        public string Id { get; set; }

        public string WorkflowDefinitionId { get; set; }

        /// <summary>
        /// A plain long, so a unit left out of the input arrives as 0.
        /// </summary>
        public long OrganizationUnitId { get; set; }

        public string Code { get; set; }

        public string Code2 { get; set; }

        public string Description { get; set; }

        public StepType Type { get; set; }

        public long? AssigneeID { get; set; }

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

        public int? PosponeDaysNumberToExpire { get; set; }
    }
}
