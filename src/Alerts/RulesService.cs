/*
 * Every rule runs through Evaluate. Evaluate resolves a fresh PersonSegmentedInfoService, runs the
 * rule for the current tenant and person, and stamps the service with the outcome so it can serve
 * as its own result segment. ExecuteRule checks the configuration, finds the customer's person,
 * collects all results and adds a ProcessResult entry for each valid one.
 * InitializeSegmentedRulesInfo evaluates activity rules the same way. RegisterNonMatchedRule logs
 * a rule that did not match.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Threading;
using Abp.UI;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.ActivitiesQuestionnaire;
using Peltafen.Compliance.People.Customers;

namespace Peltafen.Compliance.Data.Rules
{
    /// <summary>
    /// Runs the rules of alert configurations on a customer's person, each through a person info service that then
    /// stands for its result segment.
    /// </summary>
    public class RulesService : DomainService, ITransientDependency
    {
        private readonly IIocResolver _iocResolver;
        private readonly IRepository<Customer, long> _customerRepository;
        private readonly IRepository<RuleExecutionLog, long> _ruleExecutionLogRepository;

        public RulesService(IIocResolver iocResolver, IRepository<Customer, long> customerRepository, IRepository<RuleExecutionLog, long> ruleExecutionLogRepository)
        {
            _iocResolver = iocResolver;
            _customerRepository = customerRepository;
            _ruleExecutionLogRepository = ruleExecutionLogRepository;
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }

        /// <summary>
        /// The live rules on the person's activities, evaluated on the person of the activities.
        /// </summary>
        public Rule.RuleContext[] InitializeSegmentedRulesInfo(IEnumerable<RulePerRole> rulesPerRole, IEnumerable<ActivityDto> activities)
        {
            // activities must not be empty, since First throws; the rules run on the person of the
            // first activity.
            var personId = activities.First().PersonId;
            // Keeps live rules with a condition on the activity data set. Unlike ExecuteRule, the
            // rule Status is not checked, and each rule is evaluated as soon as ToArray runs.
            return rulesPerRole.Select(r => r.Rule)
                .Where(r => !r.IsDeleted && r.Conditions.Any(c => c.DataSet == PersonSegmentedInfoService.ActividadDataSet))
                .Select(r => new Rule.RuleContext { Rule = r, InfoService = Evaluate(r, personId).InfoService })
                .ToArray();
        }

        /// <summary>
        /// Runs the configuration's enabled rules on the customer's person; a disabled configuration runs none, and
        /// one that needs approval runs only once approved.
        /// </summary>
        public RuleExecutionContext ExecuteRule(SqlServerApi dbapi, RuleConfigurationDto config, long customerId,
            int? empresaPersonaId, int? sucursalPersonaId, int? empresaOperacionId, int? sucursalOperacionId)
        {
            // Approval is checked before enablement, so a configuration that is both unapproved
            // and disabled reports only that it is not approved.
            if (config.AprobacionObligatoria && !config.IsApproved)
            {
                throw new UserFriendlyException(L("RuleConfigurationNotApproved", config.Name));
            }

            if (!config.IsEnabled)
            {
                throw new UserFriendlyException(L("RuleConfigurationDisabled", config.Name));
            }

            var context = new RuleExecutionContext();
            // A missing customer also yields null here, so both a missing customer and a customer
            // without a person return an empty context without running any rule.
            var personId = _customerRepository.GetAll().Where(c => c.Id == customerId).Select(c => c.PersonId).FirstOrDefault();
            if (personId == null)
            {
                return context;
            }

            // Rules that are soft-deleted or not Enabled are skipped.
            foreach (var rule in config.RulesPerRole.Select(r => r.Rule).Where(r => !r.IsDeleted && r.Status == StatusOptions.Enabled))
            {
                var (result, infoService) = Evaluate(rule, personId.Value);
                // Every result, valid or not, is tagged with its configuration and segment before
                // it is added.
                result.RuleConfigurationId = config.Id;
                result.ResultSegment = infoService.ResultSegment;
                context.Results.Add(result);
                if (result.IsValid)
                {
                    // ResultText joins the matched conditions, so two conditions give "DS.A = '1'
                    // AND DS.B > '2'". The executed rule records the customer id passed in, not
                    // the person id the rule ran on.
                    context.ProcessResult.Add(new RuleSegmentResult
                    {
                        ResultSegment = result.ResultSegment,
                        ResultText = string.Join(" AND ", result.MatchedConditions.Select(c => $"{c.DataSet}.{c.Column} {c.Operator} '{c.Value}'")),
                        Rule = new ExecutedRule
                        {
                            Id = rule.Id,
                            Name = rule.Name,
                            Query = new RuleQuery { IsReadOnly = true },
                            PersonId = customerId,
                            EmpresaPersonaId = empresaPersonaId,
                            SucursalPersonaId = sucursalPersonaId,
                            EmpresaOperacionId = empresaOperacionId,
                            SucursalOperacionId = sucursalOperacionId
                        }
                    });
                }
            }

            return context;
        }

        public void RegisterNonMatchedRule(string workflowInstanceId, string executionId, long ruleId, string ruleName, long personId,
            int? empresaPersonaId, int? sucursalPersonaId, int? sucursalOperacionId, int tenantId)
        {
            // Only inserts, always with Matched false, within the caller's unit of work.
            _ruleExecutionLogRepository.Insert(new RuleExecutionLog
            {
                TenantId = tenantId,
                WorkflowInstanceId = workflowInstanceId,
                ExecutionId = executionId,
                RuleId = ruleId,
                RuleName = ruleName,
                Matched = false,
                PersonId = personId,
                EmpresaPersonaId = empresaPersonaId,
                SucursalPersonaId = sucursalPersonaId,
                SucursalOperacionId = sucursalOperacionId
            });
        }

        private (RuleResult Result, PersonSegmentedInfoService InfoService) Evaluate(Rule rule, long personId)
        {
            // A new instance per rule, so each segment holds its own service.
            var infoService = _iocResolver.Resolve<PersonSegmentedInfoService>();
            // The tenant comes from the current unit of work, so one must be active; RunSync
            // blocks until the rule has run.
            var result = AsyncHelper.RunSync(() => infoService.ExecuteRuleAsync(CurrentUnitOfWork.GetTenantId(), personId, rule));
            infoService.IsValid = result.IsValid;
            infoService.IdRelation = personId;
            infoService.QueryVersionNumber = 1;
            // The service forms a one-element segment made of itself, with the query version fixed
            // at 1.
            infoService.ResultSegment = new[] { infoService };
            return (result, infoService);
        }
    }
}
