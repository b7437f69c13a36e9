/*
 * SaveAlert first skips excepted rules, then inserts an Alert built from the rule result. It then
 * loads the result's configuration with its workflow definitions. Each workflow is started through
 * WorkflowService on a SqlServerApi over the current DbContext, and the started instance id is
 * written back onto the alert entity.
 */
using System;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.EntityFrameworkCore;
using Abp.Threading;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Alerts.Operational
{
    /// <summary>
    /// Stores the alerts of alert generation and starts the workflows of their configurations.
    /// </summary>
    public class AlertsService : DomainService, ITransientDependency
    {
        private readonly IRepository<Alert, long> _alertRepository;
        private readonly IRepository<RuleConfiguration, long> _ruleConfigurationRepository;
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;
        private readonly WorkflowService _workflowService;

        public AlertsService(IRepository<Alert, long> alertRepository, IRepository<RuleConfiguration, long> ruleConfigurationRepository,
            IDbContextProvider<ComplianceDbContext> dbContextProvider, WorkflowService workflowService)
        {
            _alertRepository = alertRepository;
            _ruleConfigurationRepository = ruleConfigurationRepository;
            _dbContextProvider = dbContextProvider;
            _workflowService = workflowService;
        }

        /// <summary>
        /// Stores the alert of the result's violation (without a result, an alert of none), unless the customer is
        /// excepted from its rule, and starts each workflow of its configuration in the workflow's start unit; a
        /// workflow that cannot start is reported to startWorkflowFailed and the alert stays without it.
        /// </summary>
        public void SaveAlert(int tenantId, long userId, string executionId, RuleResult result, long[] exceptions,
            DateTime? alertGenerationStarted, DateTime? alertGenerationEnded, Action<RuleConfigurationDto, Alert, ValidationException> startWorkflowFailed)
        {
            // exceptions holds rule ids for which nothing is stored. A null result skips this
            // check, so the check then never reads exceptions.
            if (result != null && exceptions.Contains(result.Rule.Id))
            {
                return;
            }

            // With a null result every result-derived field is null and IsViolation is false,
            // which records that the run matched nothing.
            var alert = new Alert
            {
                TenantId = tenantId,
                ExecutionId = executionId,
                RuleConfigurationId = result?.RuleConfigurationId,
                RuleId = result?.Rule.Id,
                RuleName = result?.Rule.Name,
                CustomerId = result?.PersonId,
                EmpresaPersonaId = result?.EmpresaPersonaId,
                SucursalPersonaId = result?.SucursalPersonaId,
                HashCode = result?.HashCode,
                IsViolation = result != null,
                GenerationStarted = alertGenerationStarted,
                GenerationEnded = alertGenerationEnded
            };
            // The alert is inserted before any workflow starts; WorkflowInstanceId is set
            // afterwards on this same object.
            _alertRepository.Insert(alert);
            if (result == null)
            {
                return;
            }

            // Single throws if the configuration no longer exists.
            var configuration = _ruleConfigurationRepository.GetAllIncluding(r => r.WorkflowDefinitions).Single(r => r.Id == result.RuleConfigurationId);
            foreach (var definition in configuration.WorkflowDefinitions)
            {
                try
                {
                    var info = AsyncHelper.RunSync(() => _workflowService.LoadWorkflowDefinitionByIdAsync(tenantId, definition.Id));
                    // The start unit is the first step's organization unit at START_LEVEL; without
                    // one, 0 is passed.
                    var startUnit = info.FirstStep?.OrganizationUnits?.FirstOrDefault(o => o.Level == ouLevel.START_LEVEL);
                    // With several definitions, each successful start overwrites
                    // WorkflowInstanceId, so the alert keeps the last instance started.
                    alert.WorkflowInstanceId = _workflowService.StartWorkflow(new SqlServerApi(_dbContextProvider.GetDbContext()), info, new StartWorkflow
                    {
                        WorkflowDefinitionId = definition.Id,
                        InitialOrganizationUnit = startUnit?.Id ?? 0,
                        GenerateFileNumber = true,
                        Notes = alert.RuleName
                    }, tenantId, userId);
                }
                catch (ValidationException va)
                {
                    // The callback receives null as the configuration. The alert keeps any id from
                    // an earlier definition, and the loop continues with the next definition.
                    // Exceptions other than ValidationException propagate.
                    startWorkflowFailed(null, alert, va);
                }
            }
        }
    }
}
