/*
 * Adds the workflow sets and their model. ConfigureWorkflows keys definitions by tenant and id,
 * ties steps, choices, units and choice targets to them through composite keys, and hangs steps
 * and choice targets from definition units through alternate keys. It also maps jobs, instances
 * and finalization reasons. SetTenantOfAddedRow runs as a tracking handler and gives a new tenant
 * row the current tenant as soon as it is tracked, so the composite tenant keys are complete
 * before save.
 */
using Abp.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.Queues;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        public virtual DbSet<WorkflowDefinition> WorkflowDefinitions { get; set; }

        public virtual DbSet<WorkflowDefinitionOU> WorkflowDefinitionOUs { get; set; }

        public virtual DbSet<Step> Steps { get; set; }

        public virtual DbSet<StepOrganizationUnit> StepOrganizationUnits { get; set; }

        public virtual DbSet<RequestedStepAttachment> RequestedStepAttachments { get; set; }

        public virtual DbSet<Choice> Choices { get; set; }

        public virtual DbSet<ChoiceTarget> ChoiceTargets { get; set; }

        public virtual DbSet<WorkflowInstance> WorkflowInstances { get; set; }

        public virtual DbSet<Job> Jobs { get; set; }

        public virtual DbSet<JobRequestedAttachment> JobRequestedAttachments { get; set; }

        public virtual DbSet<JobTargetUserAssignment> JobTargetUsers { get; set; }

        public virtual DbSet<WorkflowFinalizationReason> WorkflowInstanceFinalizationReasons { get; set; }

        public virtual DbSet<WorkflowInboxInfo> WorkflowInboxes { get; set; }

        public virtual DbSet<FileAttachment> FileAttachments { get; set; }

        public virtual DbSet<FileType> FileTypes { get; set; }

        public virtual DbSet<EventType> EventTypes { get; set; }

        public virtual DbSet<AttachmentType> AttachmentTypes { get; set; }

        public virtual DbSet<AppEvent> AppEvents { get; set; }

        /// <summary>
        /// A tenant's row takes the current tenant as it is added rather than on save, so that the rows
        /// keyed by tenant (a definition and what hangs from it) meet their parent before they are saved.
        /// </summary>
        private void SetTenantOfAddedRow(object sender, EntityTrackingEventArgs e)
        {
            // Only added rows whose TenantId is still 0 change, and only while a tenant is
            // current; with tenant 5, a new row tracked with 0 gets 5, a row set to 3 keeps 3, and
            // a context with no tenant leaves 0.
            if (e.State == EntityState.Added && e.Entry.Entity is IMustHaveTenant entity && entity.TenantId == 0 && CurrentTenantId.HasValue)
            {
                entity.TenantId = CurrentTenantId.Value;
            }
        }

        /// <summary>
        /// A definition keeps its id in every tenant, so it is keyed by tenant and id; a step belongs to
        /// one of its definition's units; the jobs of all kinds share the table Jobs, whose assignee
        /// column is AssigneeID as the given SQL reads it.
        /// </summary>
        private static void ConfigureWorkflows(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<WorkflowDefinition>(b =>
            {
                // The composite key lets equal ids exist under different tenants, so each
                // dependent pairs TenantId with the definition id in its foreign key.
                b.HasKey(w => new { w.TenantId, w.Id });
                // Steps, choices and units reach their definition through a navigation; choice
                // targets have none and are reached only from the definition.
                b.HasMany(w => w.Steps).WithOne(s => s.WorkflowDefinition).HasForeignKey(s => new { s.TenantId, s.WorkflowDefinitionId });
                b.HasMany(w => w.Choices).WithOne(c => c.WorkflowDefinition).HasForeignKey(c => new { c.TenantId, c.WorkflowDefinitionId });
                b.HasMany(w => w.WorkflowDefinitionOUs).WithOne(o => o.WorkflowDefinition).HasForeignKey(o => new { o.TenantId, o.WorkflowDefinitionId });
                b.HasMany(w => w.ChoiceTargets).WithOne().HasForeignKey(t => new { t.TenantId, t.WorkflowDefinitionId });
            });
            modelBuilder.Entity<WorkflowDefinitionOU>(b =>
            {
                // Steps and choice targets point at a unit through the pair of definition id and
                // organization unit id, which HasPrincipalKey makes an alternate key of the unit;
                // that pair must be unique among units.
                b.HasMany(o => o.Steps).WithOne().HasForeignKey(s => new { s.WorkflowDefinitionId, s.OrganizationUnitId })
                    .HasPrincipalKey(o => new { o.WorkflowDefinitionId, o.OrganizationUnitId });
                // A choice target names its unit through WorkflowDefinitionOUId, matched against
                // the unit's OrganizationUnitId.
                b.HasMany(o => o.ChoiceTargets).WithOne().HasForeignKey(t => new { t.WorkflowDefinitionId, t.WorkflowDefinitionOUId })
                    .HasPrincipalKey(o => new { o.WorkflowDefinitionId, o.OrganizationUnitId });
            });
            modelBuilder.Entity<Step>(b =>
            {
                // None of these four references has a collection on the other side.
                b.HasOne(s => s.Assignee).WithMany().HasForeignKey(s => s.AssigneeID);
                b.HasOne(s => s.Responsible).WithMany().HasForeignKey(s => s.ResponsibleId);
                b.HasOne(s => s.AssociatedAttachmentSource).WithMany().HasForeignKey(s => s.AssociatedAttachmentSourceID);
                b.HasOne(s => s.AssociatedContentStatus).WithMany().HasForeignKey(s => s.AssociatedContentStatusID);
                b.HasMany(s => s.RequestedStepAttachments).WithOne().HasForeignKey(a => a.StepId);
                // A choice leaves from its Origin step, and its targets hang from it by ChoiceId.
                b.HasMany(s => s.Choices).WithOne(c => c.Origin).HasForeignKey(c => c.OriginId);
            });
            modelBuilder.Entity<Choice>().HasMany(c => c.Targets).WithOne().HasForeignKey(t => t.ChoiceId);
            modelBuilder.Entity<WorkflowInstance>(b =>
            {
                // An instance names its definition with the same tenant-and-id pair the definition
                // is keyed by.
                b.HasOne(i => i.WorkflowDefinition).WithMany().HasForeignKey(i => new { i.TenantId, i.WorkflowDefinitionId });
                b.HasOne(i => i.Creator).WithMany().HasForeignKey(i => i.CreatorId);
                b.HasMany(i => i.Attachments).WithOne().HasForeignKey(a => a.WorkflowInstanceId);
                // Jobs find their instance by WorkflowInstanceID.
                b.HasMany(i => i.Jobs).WithOne(j => j.WorkflowInstance).HasForeignKey(j => j.WorkflowInstanceID);
            });
            modelBuilder.Entity<Job>(b =>
            {
                // The property is AssignedTo in code but the column is AssigneeID, the same name
                // that the Step key uses.
                b.HasOne(j => j.Assignee).WithMany().HasForeignKey(j => j.AssignedTo);
                b.Property(j => j.AssignedTo).HasColumnName("AssigneeID");
                // Previous links a job to another row of the same set.
                b.HasOne(j => j.Previous).WithMany().HasForeignKey(j => j.PreviousId);
                b.HasOne(j => j.DistributingProcedureAcknowledging).WithMany().HasForeignKey(j => j.DistributingProcedureAcknowledgingId);
            });
            // These types are only registered so that EF Core includes them in the model; their
            // mapping comes from convention and the types themselves.
            modelBuilder.Entity<JobUser>();
            modelBuilder.Entity<JobOrganizationUnit>();
            modelBuilder.Entity<JobBundle>();
            modelBuilder.Entity<JobBundleRestriction>();
            // A finalization reason points to its instance by InstanceId, with no collection on
            // the instance.
            modelBuilder.Entity<WorkflowFinalizationReason>().HasOne(r => r.Instance).WithMany().HasForeignKey(r => r.InstanceId);
            // Keyless and mapped to no table or view, so its rows come only from raw SQL queries,
            // and EF Core never saves it.
            modelBuilder.Entity<UserOUnit>().HasNoKey().ToView(null);
        }
    }
}
