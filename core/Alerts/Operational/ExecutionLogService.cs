/*
 * Writes one execution log row for each rule query that matched during alert generation. Each row
 * records the query text, the data segments queried and the person and operation identifiers
 * involved.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.Alerts.Operational
{
    /// <summary>
    /// Records the rules an alert generation run evaluated on a customer.
    /// </summary>
    public class ExecutionLogService : DomainService, ITransientDependency
    {
        private readonly IRepository<RuleExecutionLog, long> _ruleExecutionLogRepository;

        public ExecutionLogService(IRepository<RuleExecutionLog, long> ruleExecutionLogRepository)
        {
            _ruleExecutionLogRepository = ruleExecutionLogRepository;
        }

        public void RegisterRuleQuery(string executionId, IEnumerable<ISegmentedInfoService> segments, string queryText, bool isReadOnly, string ruleName, long ruleId,
            long personId, int? empresaPersonaId, int? sucursalPersonaId, int? empresaOperacionId, int? sucursalOperacionId, long? transaccionOperacionId)
        {
            // Each row is written with Matched set to true, so every row in this log marks a
            // match. The call only inserts and does not save.
            _ruleExecutionLogRepository.Insert(new RuleExecutionLog
            {
                ExecutionId = executionId,
                RuleId = ruleId,
                RuleName = ruleName,
                Matched = true,
                QueryText = queryText,
                IsReadOnly = isReadOnly,
                Segments = string.Join(", ", segments.Select(s => $"{s.Name} {s.IdRelation} v{s.QueryVersionNumber}")),
                PersonId = personId,
                EmpresaPersonaId = empresaPersonaId,
                SucursalPersonaId = sucursalPersonaId,
                EmpresaOperacionId = empresaOperacionId,
                SucursalOperacionId = sucursalOperacionId,
                TransaccionOperacionId = transaccionOperacionId
            });
        }
    }
}
