/*
 * Persistence model for alert rule configurations and their two join entities. RuleConfiguration
 * is tenant-bound and fully audited, so it is soft-deleted and tracks creation, modification and
 * deletion. It holds condition texts in three string value types, optional scope and auxiliary
 * values, and links to a rule, an optional schedule, users, workflow definitions and join rows.
 * Approve is its only behavior. RulePerRole and RuleConfigurationUser each point back to a
 * configuration through RuleConfigurationId.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.Domain.Values;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Alerts.Parametrization
{
    /// <summary>
    /// An alert rule configuration: the rules it runs (RulesPerRole), who approves it, the analysts answering for
    /// its non-compliance, and the workflows an alert of it starts.
    /// </summary>
    public class RuleConfiguration : FullAuditedEntity<long>, IMustHaveTenant
    {
        /// <summary>
        /// Required by IMustHaveTenant, so every configuration belongs to exactly one tenant.
        /// </summary>
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual bool NotificarResponsableAnalistaIncumplimiento { get; set; }

        public virtual bool AprobacionObligatoria { get; set; }

        public virtual int TipoRegla { get; set; }

        public virtual bool IsEnabled { get; set; }

        public virtual bool IsApproved { get; set; }

        public virtual long? ApproverUserId { get; set; }

        public virtual DateTime? ApprovalTime { get; set; }

        public virtual UnvalidatedSQLString ConditionSQL { get; set; }

        public virtual UnvalidatedXPathString ConditionXPath { get; set; }

        public virtual AxaptaXPathString ConditionAxaptaXPath { get; set; }

        public virtual bool? ScopeCiaPrincipal { get; set; }

        public virtual bool? ScopeCiaAdherida { get; set; }

        public virtual bool? ScopeCiaAdicional { get; set; }

        public virtual bool? ValorBoolAuxiliar { get; set; }

        public virtual decimal? ValorDecimalAuxiliar { get; set; }

        public virtual string ValorStringAuxiliar { get; set; }

        public virtual int? SupervisedEntity { get; set; }

        public virtual int? EmployeeSupervised { get; set; }

        /// <summary>
        /// This is a single optional rule link, kept beside the RulesPerRole collection.
        /// </summary>
        public virtual long? RuleId { get; set; }

        public virtual Rule Rule { get; set; }

        public virtual long? RuleScheduleConfigurationId { get; set; }

        /// <summary>
        /// JsonIgnore keeps the schedule out of JSON, because the schedule lists its configurations
        /// in turn and serializing it would loop back here.
        /// </summary>
        [JsonIgnore]
        public virtual RuleScheduleConfiguration RuleScheduleConfiguration { get; set; }

        /// <summary>
        /// Collections start as empty lists, so code can add to them on a new entity without a null
        /// check.
        /// </summary>
        public virtual ICollection<User> ApproversUser { get; set; } = new List<User>();

        public virtual ICollection<User> ResponsablesAnalistasIncumplimientoUser { get; set; } = new List<User>();

        public virtual ICollection<WorkflowDefinition> WorkflowDefinitions { get; set; } = new List<WorkflowDefinition>();

        public virtual ICollection<RulePerRole> RulesPerRole { get; set; } = new List<RulePerRole>();

        public virtual ICollection<RuleConfigurationUser> RuleConfigurationUsers { get; set; } = new List<RuleConfigurationUser>();

        /// <summary>
        /// Sets the flag, the approver and the time together. IsEnabled is left unchanged, and
        /// calling Approve again overwrites the approver and the time.
        /// </summary>
        public virtual void Approve(long userId)
        {
            IsApproved = true;
            ApproverUserId = userId;
            // Uses local server time, not UTC.
            ApprovalTime = DateTime.Now;
        }
    }

    /// <summary>
    /// A rule that a configuration runs.
    /// </summary>
    public class RulePerRole : Entity<long>
    {
        public virtual long RuleConfigurationId { get; set; }

        public virtual long RuleId { get; set; }

        public virtual Rule Rule { get; set; }
    }

    /// <summary>
    /// A role (or, without one, any user) that schedules a configuration.
    /// </summary>
    public class RuleConfigurationUser : Entity<long>
    {
        public virtual long RuleConfigurationId { get; set; }

        /// <summary>
        /// Nullable, so a row can exist with no role.
        /// </summary>
        public virtual int? RoleId { get; set; }

        public virtual Role Role { get; set; }
    }
}
