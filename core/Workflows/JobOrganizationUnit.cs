using System.ComponentModel.DataAnnotations.Schema;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job of an Organization step, for a unit: its unit is the job's OrganizationUnitId.
    /// </summary>
    public class JobOrganizationUnit : Job
    {
        [NotMapped]
        public virtual WorkflowOrganizationUnit WorkflowOrganizationUnit
        {
            get => new WorkflowOrganizationUnit { OrganizationUnitId = OrganizationUnitId ?? 0 };
            set => OrganizationUnitId = value?.OrganizationUnitId;
        }

        public virtual int OrganizationUnitLevel { get; set; }
    }
}
