/*
 * Adds the alert and rule entity sets to the context. ConfigureAlerts shapes the rule
 * configuration: value-object conversions for its condition strings, named join tables for its
 * many-to-many user and workflow links, and the foreign keys of its role and user rows.
 * SetTenantUser stamps an entity with a tenant and a modifying user, and touches only the
 * interfaces the entity implements.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.Domain.Values;
using Peltafen.Compliance.People.Customers;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        public virtual DbSet<Rule> Rules { get; set; }

        public virtual DbSet<RuleConfiguration> RuleConfigurations { get; set; }

        public virtual DbSet<RulePerRole> RulesPerRole { get; set; }

        public virtual DbSet<RuleConfigurationUser> RuleConfigurationUsers { get; set; }

        public virtual DbSet<RuleScheduleConfiguration> RuleScheduleConfigurations { get; set; }

        public virtual DbSet<Alert> Alerts { get; set; }

        public virtual DbSet<AlertSystemLog> AlertSystemLogs { get; set; }

        public virtual DbSet<RuleExecutionLog> RuleExecutionLogs { get; set; }

        public virtual DbSet<AlertException> AlertExceptions { get; set; }

        public virtual DbSet<CustomerEmployeeRel> CustomerEmployeeRels { get; set; }

        private static void ConfigureAlerts(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<RuleConfiguration>(b =>
            {
                // Each condition column stores the wrapped string; on read the value is wrapped
                // again, with the SQL and first XPath conditions coming back in their Unvalidated
                // types.
                b.Property(r => r.ConditionSQL).HasConversion(v => v.SQLString, v => new UnvalidatedSQLString(v));
                b.Property(r => r.ConditionXPath).HasConversion(v => v.XPathString, v => new UnvalidatedXPathString(v));
                b.Property(r => r.ConditionAxaptaXPath).HasConversion(v => v.XPathString, v => new AxaptaXPathString(v));
                // Each many-to-many link gets its own named join table; without UsingEntity, EF
                // Core would give these tables its default names.
                b.HasMany(r => r.ApproversUser).WithMany().UsingEntity(j => j.ToTable("RuleConfigurationApprovers"));
                b.HasMany(r => r.ResponsablesAnalistasIncumplimientoUser).WithMany().UsingEntity(j => j.ToTable("RuleConfigurationAnalysts"));
                b.HasMany(r => r.WorkflowDefinitions).WithMany().UsingEntity(j => j.ToTable("RuleConfigurationWorkflowDefinitions"));
                // Role and user rows point back by RuleConfigurationId and have no navigation to
                // the configuration.
                b.HasMany(r => r.RulesPerRole).WithOne().HasForeignKey(r => r.RuleConfigurationId);
                b.HasMany(r => r.RuleConfigurationUsers).WithOne().HasForeignKey(r => r.RuleConfigurationId);
            });
        }

        /// <summary>
        /// Stamps the entity as changed by the user of the tenant.
        /// </summary>
        public void SetTenantUser(object entity, int? tenantId, long userId)
        {
            // The tenant is set only when the entity must have one and a value is given; a null
            // tenantId leaves TenantId as it was.
            if (entity is IMustHaveTenant mustHaveTenant && tenantId.HasValue)
            {
                mustHaveTenant.TenantId = tenantId.Value;
            }

            // Only the last modifier's id is set; the modification time is left untouched here.
            if (entity is IModificationAudited modificationAudited)
            {
                modificationAudited.LastModifierUserId = userId;
            }
        }
    }
}
