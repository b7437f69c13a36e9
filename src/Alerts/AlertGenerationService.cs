/*
 * Processes one customer against one rule configuration. ExecuteAlertGenerationProcess gathers the
 * customer's exceptions and latest activities, executes the rules and records the query of every
 * result segment. It then saves an alert for each valid result and registers the live rules that
 * produced no segment. When nothing was valid, it saves an alert without a result. When no
 * SqlServerApi is passed, results are filtered by the query versions of the latest activities
 * instead of by validity. Validation failures while saving go to
 * Notifications.StartWorkflowFailed; other exceptions propagate to the caller.
 */
using Abp.Dependency;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using System;
using System.Collections.Generic;
using System.Linq;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Localization.SourceFiles;
using Peltafen.Compliance.Logging.Dto;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.ActivitiesQuestionnaire;
using Peltafen.Compliance.People.Domiciles;

namespace Peltafen.Compliance.Alerts
{
    /// <summary>
    /// Provides features for processing one known configuration, 
    /// i.e. responds within one only execution as a endpoint service.
    /// </summary>
    public partial class AlertGenerationService : DomainService, IDisposable, ITransientDependency
    {
        /// <summary>
        /// The callbacks default to no-ops, and the caller may replace them before running the
        /// process.
        /// </summary>
        public AlertGenerationServiceNotifications Notifications { get; set; } = new();

        public void Dispose()
        {
        }

        #region Execute alert generation
        public void ExecuteAlertGenerationProcess(
            SqlServerApi dbapi,
            RuleConfigurationDto config,
            int tenantId,
            long userId,
            string executionId,
            long personId,
            int? empresaPersonaId,
            int? sucursalPersonaId,
            int? empresaOperacionId,
            int? sucursalOperacionId)
        {
            // Check exceptions
            var exceptions = _exceptionsService.GetForCustomer(personId) ?? new long[0];
            // Query version numbers of the customer's latest activities. When there are none,
            // infoDependentRules stays null and Dependents is null on every result.
            var activityQueryVersionNumbers = new List<int>();

            Rule.RuleContext[] infoDependentRules = null;

            var latestActivity = _activitiesQuestionaireService.GetLatestActivitiesForCustomer(personId);
            activityQueryVersionNumbers.AddRange(latestActivity.Select(x => x.QueryVersionNumber));

            if (latestActivity.Any())
                infoDependentRules = _rulesService.InitializeSegmentedRulesInfo(config.RulesPerRole, latestActivity);

            // The rule context is disposed when the method returns, after all results have been
            // saved.
            using var ruleContext = _rulesService.ExecuteRule(dbapi, config, personId,
                empresaPersonaId, sucursalPersonaId, empresaOperacionId, sucursalOperacionId);

            var segmentsToLogout = ruleContext.ProcessResult.ToList();

            if (dbapi == null)
            {
                // Without a connection, segments whose first result segment carries a
                // latest-activity query version are dropped; a segment with no result segment
                // counts as version 0. The rules of dropped segments are then registered as
                // non-matched below.
                segmentsToLogout = segmentsToLogout.Where(e => !latestActivity.Select(e => e.QueryVersionNumber).Contains(e.ResultSegment?.FirstOrDefault()?.QueryVersionNumber ?? 0)).ToList();
            }

            // Log query information
            foreach (var segment in segmentsToLogout)
            {
                _executionLogService.RegisterRuleQuery(
                    executionId,
                    segment.ResultSegment?.ToArray() ?? new ISegmentedInfoService[0],
                    segment.ResultText ?? string.Empty,
                    segment.Rule.Query.IsReadOnly,
                    segment.Rule.Name,
                    segment.Rule.Id,
                    segment.Rule.PersonId,
                    segment.Rule.EmpresaPersonaId,
                    segment.Rule.SucursalPersonaId,
                    segment.Rule.EmpresaOperacionId,
                    segment.Rule.SucursalOperacionId,
                    segment.Rule.TransaccionOperacionId);
            }

            // Define results
            IEnumerable<RuleResult> validResults;
            if (dbapi is null)
            {
                // Keeps results that have at least one segment with a latest-activity version but
                // whose first segment's version is not one of them. Example: with versions [3, 4],
                // a result with segment versions [5, 3] is kept and one with [3] is not. The query
                // is lazy and is evaluated by both Any and the loop.
                validResults = ruleContext.Results
                               .Where(e => (e.ResultSegment?.Any(e => activityQueryVersionNumbers.Contains(e.QueryVersionNumber)) ?? false))
                               .Where(e => !activityQueryVersionNumbers.Contains(e.ResultSegment?.FirstOrDefault()?.QueryVersionNumber ?? 0));
            }
            else
            {
                // With a connection, a result counts only when every segment is valid; ToArray
                // fixes the set once.
                validResults = ruleContext.Results.Where(e => e.ResultSegment.All(i => i.IsValid)).ToArray();
            }
            // Computed before saving, so a result whose save fails with a ValidationException
            // still counts and suppresses the empty alert at the end.
            var hasAlerts = validResults.Any();

            // Run extended info
            foreach (var result in validResults)
            {
                try
                {
                    // The domicile is looked up again for each result of the same customer.
                    result.Domicile = GetDomicile(personId);

                    // Every saved alert gets a new random hash code.
                    result.HashCode = Guid.NewGuid().ToString();
                    result.ExecutionId = executionId;
                    result.Exceptions = exceptions;
                    result.PersonId = personId;
                    result.EmpresaPersonaId = empresaPersonaId;
                    result.SucursalPersonaId = sucursalPersonaId;
                    result.EmpresaOperacionId = empresaOperacionId;
                    result.SucursalOperacionId = sucursalOperacionId;
                    result.ClaveSujeto = null;

                    // Only for printing
                    result.Dependents = infoDependentRules?.Where(e => e.IsValid()
                        && e.InfoService is ISegmentedInfoService i
                        && i.ResultSegment.Any(j =>
                            result.ResultSegment.Any(k => k.IdRelation == j.IdRelation))
                    ).ToArray();

                    _alertsService.SaveAlert(
                        tenantId,
                        userId,
                        executionId,
                        result,
                        exceptions,
                        config.AlertGenerationStarted,
                        config.AlertGenerationEnded,
                        Notifications.StartWorkflowFailed);
                }
                catch (ValidationException va)
                {
                    // The alert argument is null here, and the loop continues with the next
                    // result.
                    Notifications.StartWorkflowFailed?.Invoke(config, null, va);
                    continue;
                }
                catch (Exception)
                {
                    // Any other exception stops the remaining results, the non-match registration
                    // and the empty alert.
                    throw;
                }
            }

            // Logout rules that doesn't match
            foreach (var rule in config.RulesPerRole
                .Where(e => e.Rule.IsDeleted == false)
                .Where(rule => segmentsToLogout.Any(sl => sl.Rule.Id == rule.Rule.Id) == false))
            {
                // A live rule counts as non-matched when no segment in segmentsToLogout belongs to
                // it, including segments removed by the version filter above.
                _rulesService.RegisterNonMatchedRule(config.WorkflowInstanceId, executionId, rule.Rule.Id, rule.Rule.Name, personId, empresaPersonaId, sucursalPersonaId, sucursalOperacionId, tenantId);
            }

            // Create an alert without violations
            if ((!hasAlerts) && personId != 0)
            {
                // Saves an alert with a null result to record a run for a customer with no valid
                // results; this is skipped when personId is 0.
                _alertsService.SaveAlert(
                        tenantId,
                        userId,
                        executionId,
                        null,
                        exceptions,
                        config.AlertGenerationStarted,
                        config.AlertGenerationEnded,
                        Notifications.StartWorkflowFailed);
            }
        }
        #endregion
    }
}
