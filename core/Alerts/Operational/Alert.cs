using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Alerts.Operational
{
    /// <summary>
    /// The outcome of a rule configuration's run on a customer: a violation of one of its rules, or (without a
    /// rule) none; an alert of a violation starts the configuration's workflows.
    /// </summary>
    public class Alert : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string ExecutionId { get; set; }

        public virtual long? RuleConfigurationId { get; set; }

        public virtual long? RuleId { get; set; }

        public virtual string RuleName { get; set; }

        public virtual long? CustomerId { get; set; }

        public virtual int? EmpresaPersonaId { get; set; }

        public virtual int? SucursalPersonaId { get; set; }

        public virtual string HashCode { get; set; }

        public virtual bool IsViolation { get; set; }

        public virtual string WorkflowInstanceId { get; set; }

        public virtual DateTime? GenerationStarted { get; set; }

        public virtual DateTime? GenerationEnded { get; set; }
    }

    /// <summary>
    /// A line of the alert system's log: a run's failure or a business event, with its details.
    /// </summary>
    public class AlertSystemLog : CreationAuditedEntity<long>, IMayHaveTenant
    {
        protected AlertSystemLog()
        {
        }

        public AlertSystemLog(int? tenantId, string executionId, long? alertId, long? ruleScheduleConfigurationId, long? entityId, string origin, string type, string message, string details)
        {
            TenantId = tenantId;
            ExecutionId = executionId;
            AlertId = alertId;
            RuleScheduleConfigurationId = ruleScheduleConfigurationId;
            EntityId = entityId;
            Origin = origin;
            Type = type;
            Message = message;
            Details = details;
        }

        public virtual int? TenantId { get; set; }

        public virtual string ExecutionId { get; set; }

        public virtual long? AlertId { get; set; }

        public virtual long? RuleScheduleConfigurationId { get; set; }

        public virtual long? EntityId { get; set; }

        public virtual string Origin { get; set; }

        public virtual string Type { get; set; }

        public virtual string Message { get; set; }

        public virtual string Details { get; set; }
    }

    /// <summary>
    /// A rule evaluated in a run on a customer: matched, with the query it ran, or not matched.
    /// </summary>
    public class RuleExecutionLog : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string ExecutionId { get; set; }

        public virtual long RuleId { get; set; }

        public virtual string RuleName { get; set; }

        public virtual bool Matched { get; set; }

        public virtual string QueryText { get; set; }

        public virtual bool IsReadOnly { get; set; }

        public virtual string Segments { get; set; }

        public virtual long PersonId { get; set; }

        public virtual int? EmpresaPersonaId { get; set; }

        public virtual int? SucursalPersonaId { get; set; }

        public virtual int? EmpresaOperacionId { get; set; }

        public virtual int? SucursalOperacionId { get; set; }

        public virtual long? TransaccionOperacionId { get; set; }

        public virtual string WorkflowInstanceId { get; set; }
    }

    /// <summary>
    /// A rule that does not raise alerts on a customer.
    /// </summary>
    public class AlertException : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long CustomerId { get; set; }

        public virtual long RuleId { get; set; }
    }
}
