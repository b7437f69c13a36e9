/*
 * Writes report rows to AlertSystemLog for one rule configuration. The indicator run opens its own
 * unit of work under the given tenant, counts the configuration's violation alerts and logs one
 * summary row. The audit run uses whatever unit of work and tenant filter are current and logs one
 * row per matching alert. The two constants tag each row with the report that wrote it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;

namespace Peltafen.Compliance.People.CatIndicadorSensible
{
    /// <summary>
    /// The sensitive indicator of a rule configuration (its alerts of violations) and the audit of its
    /// non-compliance (those of its violations that no workflow attends), both written to the alert system's log.
    /// </summary>
    public class CatIndicadorSensibleAppService : ComplianceServiceBase, ITransientDependency
    {
        /// <summary>
        /// Each constant is passed twice to AlertSystemLog, in two adjacent constructor positions.
        /// </summary>
        public const string IndicadorSensible = "IndicadorSensible";
        public const string AuditoriaIncumplimiento = "AuditoriaIncumplimiento";

        private readonly IRepository<Alert, long> _alertRepository;
        private readonly IRepository<RuleConfiguration, long> _ruleConfigurationRepository;
        private readonly IRepository<AlertSystemLog, long> _alertSystemLogRepository;

        public CatIndicadorSensibleAppService(IRepository<Alert, long> alertRepository, IRepository<RuleConfiguration, long> ruleConfigurationRepository, IRepository<AlertSystemLog, long> alertSystemLogRepository)
        {
            _alertRepository = alertRepository;
            _ruleConfigurationRepository = ruleConfigurationRepository;
            _alertSystemLogRepository = alertSystemLogRepository;
        }

        /// <summary>
        /// Status 1 with the count of the configuration's violations; 0 when the configuration does not exist.
        /// </summary>
        public IndicadorSensibleReporteGenerado ExecuteIndicadorSensibleGeneration(int? tenantId, long? ruleConfigurationId)
        {
            // Begin starts a new unit of work, and SetTenantId points the data filters at tenantId
            // (null being the host) until disposal. Both scopes close on every return path, the
            // early one included.
            using (var uow = UnitOfWorkManager.Begin())
            using (UnitOfWorkManager.Current.SetTenantId(tenantId))
            {
                // A null ruleConfigurationId matches no configuration and leads to status 0.
                var configuration = _ruleConfigurationRepository.FirstOrDefault(r => r.Id == ruleConfigurationId);
                if (configuration == null)
                {
                    // Returned without calling Complete; nothing was written on this path.
                    return new IndicadorSensibleReporteGenerado { Status = 0, Message = L("NoRuleConfigurationFound") };
                }

                // For example, 5 alerts for the configuration, 3 of them violations, gives 3.
                var violations = _alertRepository.Count(a => a.RuleConfigurationId == configuration.Id && a.IsViolation);
                // For a configuration named Risk with 3 violations, the message is "Risk: 3".
                var message = $"{configuration.Name}: {violations}";
                // The row takes the configuration's own TenantId rather than the tenantId
                // argument. It puts a fresh GUID string where the audit rows put the alert's
                // ExecutionId, and the configuration's Id where they put the CustomerId.
                _alertSystemLogRepository.Insert(new AlertSystemLog(configuration.TenantId, Guid.NewGuid().ToString(), null, configuration.RuleScheduleConfigurationId, configuration.Id, IndicadorSensible, IndicadorSensible, message, null));
                // Without Complete, the inserted row is discarded when the unit of work is
                // disposed.
                uow.Complete();
                return new IndicadorSensibleReporteGenerado { Status = 1, Message = message };
            }
        }

        /// <summary>
        /// Logs each violation of the configuration raised up to the audit date that no workflow attends.
        /// </summary>
        public async Task GeneraAuditoriaReporteIncumplimiento(DateTime fechaAuditoria, long? ruleConfigurationId)
        {
            // end is midnight after the audit date, so CreationTime < end keeps everything up to
            // the end of that day whatever the time part of fechaAuditoria. An audit at 09:00
            // still includes alerts created at 23:59 that day.
            var end = fechaAuditoria.Date.AddDays(1);
            // All matching alerts are loaded into memory before any log row is written.
            var alerts = await _alertRepository.GetAll()
                .Where(a => a.RuleConfigurationId == ruleConfigurationId && a.IsViolation && a.WorkflowInstanceId == null && a.CreationTime < end)
                .ToListAsync();
            // Rows are inserted one at a time with no explicit commit here, so they persist only
            // with the surrounding unit of work.
            foreach (var alert in alerts)
            {
                // The message is the rule name followed by the audit date in yyyy-MM-dd format in
                // parentheses.
                await _alertSystemLogRepository.InsertAsync(new AlertSystemLog(alert.TenantId, alert.ExecutionId, alert.Id, null, alert.CustomerId, AuditoriaIncumplimiento, AuditoriaIncumplimiento, $"{alert.RuleName} ({fechaAuditoria:yyyy-MM-dd})", null));
            }
        }
    }

    /// <summary>
    /// Carries the Status and Message of one indicator run.
    /// </summary>
    public class IndicadorSensibleReporteGenerado
    {
        public int Status { get; set; }

        public string Message { get; set; }
    }
}
