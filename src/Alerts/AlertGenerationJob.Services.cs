/*
 * Gives the alert generation job its database provider, services and mapper through the
 * constructor, plus a tenant-side connection string. It also turns a stored rule configuration
 * into the DTO that alert generation runs, with the configuration's rules attached.
 */
using System.Linq;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.ObjectMapping;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Logging;

namespace Peltafen.Compliance.Alerts
{
    public partial class AlertGenerationJob
    {
        private readonly ComplianceDbContextProvider _dbContextProvider;
        private readonly AlertGenerationService _alertGenerationService;
        private readonly LogService _logService;
        private readonly IObjectMapper _objectMapper;

        public AlertGenerationJob(ComplianceDbContextProvider dbContextProvider, AlertGenerationService alertGenerationService, LogService logService, IObjectMapper objectMapper)
        {
            _dbContextProvider = dbContextProvider;
            _alertGenerationService = alertGenerationService;
            _logService = logService;
            _objectMapper = objectMapper;
        }

        /// <summary>
        /// Resolved anew on every read, for the tenant side.
        /// </summary>
        private string _peltafenComplianceConnection => ConnectionStringResolver.GetNameOrConnectionString(new ConnectionStringResolveArgs(MultiTenancySides.Tenant));

        private string Localize(string name)
        {
            return L(name);
        }

        /// <summary>
        /// The configuration as alert generation runs it, with its rules.
        /// </summary>
        private RuleConfigurationDto ToRuleConfigurationDto(ComplianceDbContext dbcontext, RuleConfiguration rule)
        {
            var dto = _objectMapper.Map<RuleConfigurationDto>(rule);
            // Rules per role are queried separately with their Rule loaded, which replaces
            // whatever the mapper set. A configuration without rules gets an empty list.
            dto.RulesPerRole = dbcontext.RulesPerRole.Include(r => r.Rule).Where(r => r.RuleConfigurationId == rule.Id).ToList();
            return dto;
        }
    }
}
