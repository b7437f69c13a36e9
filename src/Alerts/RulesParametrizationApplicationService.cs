/*
 * Manages the current tenant's alert rule configurations and the recurring schedules that run
 * them, and hands work to the job launchers. A rule links to workflow definitions, approver users
 * and responsible analysts, and the save path reconciles these against the id lists in the input.
 * A schedule claims rules by name and is re-registered with the launcher after every save. Most
 * queries turn off ABP's tenant filters and restrict by a tenant id resolved from the unit of work
 * or the session. Tracked edits are written when the unit of work completes, except where
 * SaveChangesAsync is called to obtain ids first.
 */
using Abp.Authorization;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Workflows;
using Peltafen.Compliance.Dto;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq.Extensions;
using Abp.Runtime.Session;
using Abp.Application.Services.Dto;
using Abp;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using Abp.Timing;
using Abp.UI;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Pdf;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Alerts
{
    /// <summary>
    /// Every method needs a tenant-side caller with the Alerts permission. Methods carrying their
    /// own AbpAuthorize also need that permission, while the listing and launch methods rely on
    /// Alerts alone.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    [AbpAuthorize("Alerts")]
    public class RulesParametrizationApplicationService : ComplianceAppServiceBase, IRulesParametrizationApplicationService
    {
        private readonly IRepository<User, long> _userRepository;
        private readonly IRepository<WorkflowDefinition, string> _workflowDefinitionRepository;
        private readonly IRepository<RuleConfiguration, long> _ruleConfigurationRepository;
        private readonly IRepository<RuleScheduleConfiguration, long> _ruleScheduleConfigurationRepository;
        /// <summary>
        /// Registers, and immediately runs, alert generation for a schedule and its rules.
        /// Unscheduling goes through a static member of the same type.
        /// </summary>
        private readonly AlertGenerationJobLauncher _alertGenerationJoblauncher;
        /// <summary>
        /// Runs a single rule on demand for LaunchAuditoriaIncumplimiento.
        /// </summary>
        private readonly AuditoriaIncumplimientoJobLauncher _auditoriaIncumplimientoJobLauncher;
        /// <summary>
        /// Turns an AlertReportModel into PDF bytes for GetAlertReport.
        /// </summary>
        private readonly AlertReportBuilderService _alertReportBuilderService;
        /// <summary>
        /// Keeps the generated PDF bytes under the FileDto token, so the client can fetch them in a
        /// later request.
        /// </summary>
        private readonly ITempFileCacheManager _tempFileCacheManager;

        public RulesParametrizationApplicationService(
            IRepository<User, long> userRepository,
            IRepository<WorkflowDefinition, string> workflowDefinitionRepository,
            IRepository<RuleConfiguration, long> ruleConfigurationRepository,
            IRepository<RuleScheduleConfiguration, long> ruleScheduleConfigurationRepository
            , AlertGenerationJobLauncher alertGenerationJoblauncher,
            AuditoriaIncumplimientoJobLauncher auditoriaIncumplimientoJobLauncher,
            AlertReportBuilderService alertReportBuilderService,
            ITempFileCacheManager tempFileCacheManager)
        {
            _userRepository = userRepository;
            _workflowDefinitionRepository = workflowDefinitionRepository;
            _ruleConfigurationRepository = ruleConfigurationRepository;
            _ruleScheduleConfigurationRepository = ruleScheduleConfigurationRepository;
            _alertGenerationJoblauncher = alertGenerationJoblauncher;
            _auditoriaIncumplimientoJobLauncher = auditoriaIncumplimientoJobLauncher;
            _alertReportBuilderService = alertReportBuilderService;
            _tempFileCacheManager = tempFileCacheManager;
        }

        #region RuleConfiguration

        /// <summary>
        /// Updates when Id is set and inserts otherwise, copying the scalar fields and the three
        /// condition strings. It then reconciles the three link collections with the input lists.
        /// No save is called here, so the changes, including a new row, are written when the unit
        /// of work completes. A missing Id makes GetAsync throw before anything changes.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task CreateOrUpdateRuleConfiguration(RuleConfigurationEditInput input)
        {
            RuleConfiguration lobjRuleConfiguration;

            if (input.Id.HasValue)
            {
                lobjRuleConfiguration = await _ruleConfigurationRepository.GetAsync(input.Id.Value);

                lobjRuleConfiguration.Name = input.Name;
                lobjRuleConfiguration.Description = input.Description;
                lobjRuleConfiguration.NotificarResponsableAnalistaIncumplimiento = input.NotificarResponsableAnalistaIncumplimiento;
                lobjRuleConfiguration.AprobacionObligatoria = input.AprobacionObligatoria;
                lobjRuleConfiguration.TipoRegla = input.TipoRegla;
                lobjRuleConfiguration.IsEnabled = input.IsEnabled;

                // A null condition in the input clears the stored one. Otherwise a new value
                // object wraps the submitted string and replaces the old one, even when the text
                // is unchanged. The two XPath conditions below follow the same rule.
                if (input.ConditionSQL == null)
                {
                    if (lobjRuleConfiguration.ConditionSQL != null)
                        lobjRuleConfiguration.ConditionSQL = null;
                }
                else
                {
                    lobjRuleConfiguration.ConditionSQL = new Domain.Values.UnvalidatedSQLString(input.ConditionSQL.SQLString);
                }

                if (input.ConditionXPath == null)
                {
                    if (lobjRuleConfiguration.ConditionXPath != null)
                        lobjRuleConfiguration.ConditionXPath = null;
                }
                else
                {
                    lobjRuleConfiguration.ConditionXPath = new Domain.Values.UnvalidatedXPathString(input.ConditionXPath.XPathString);
                }

                if (input.ConditionAxaptaXPath == null)
                {
                    if (lobjRuleConfiguration.ConditionAxaptaXPath != null)
                        lobjRuleConfiguration.ConditionAxaptaXPath = null;
                }
                else
                {
                    lobjRuleConfiguration.ConditionAxaptaXPath = new Domain.Values.AxaptaXPathString(input.ConditionAxaptaXPath.XPathString);
                }

                lobjRuleConfiguration.ScopeCiaPrincipal = input.ScopeCiaPrincipal;
                lobjRuleConfiguration.ScopeCiaAdherida = input.ScopeCiaAdherida;
                lobjRuleConfiguration.ScopeCiaAdicional = input.ScopeCiaAdicional;
                lobjRuleConfiguration.ValorBoolAuxiliar = input.ValorBoolAuxiliar;
                lobjRuleConfiguration.ValorDecimalAuxiliar = input.ValorDecimalAuxiliar;
                lobjRuleConfiguration.ValorStringAuxiliar = input.ValorStringAuxiliar;

                // Tenant filters stay off while the link collections load, so linked users and
                // definitions are not hidden by tenant filtering. That is why the user lookups
                // below add their own TenantId test.
                using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
                using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
                {
                    await _ruleConfigurationRepository.UpdateAsync(lobjRuleConfiguration);
                    // All three collections must be loaded before the reconciliation below, which
                    // reads them to decide what to add and what to remove.
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.ApproversUser);
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser);
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.WorkflowDefinitions);
                }

                
            }
            else
            {
                // CreatorUserId comes from the session. The entity's Id is assigned only when the
                // insert is flushed by the unit of work.
                lobjRuleConfiguration = new RuleConfiguration
                {
                    Name = input.Name,
                    Description = input.Description,
                    NotificarResponsableAnalistaIncumplimiento = input.NotificarResponsableAnalistaIncumplimiento,
                    AprobacionObligatoria = input.AprobacionObligatoria,
                    TipoRegla = input.TipoRegla,
                    IsEnabled = input.IsEnabled,
                    ScopeCiaAdherida = input.ScopeCiaAdherida,
                    ScopeCiaAdicional = input.ScopeCiaAdicional,
                    ScopeCiaPrincipal = input.ScopeCiaPrincipal,
                    ValorBoolAuxiliar = input.ValorBoolAuxiliar,
                    ValorDecimalAuxiliar = input.ValorDecimalAuxiliar,
                    ValorStringAuxiliar = input.ValorStringAuxiliar,
                    CreatorUserId = AbpSession.UserId
                };

                if (input.ConditionSQL != null )
                {
                    lobjRuleConfiguration.ConditionSQL = new Domain.Values.UnvalidatedSQLString(input.ConditionSQL.SQLString);
                }

                if (input.ConditionXPath != null)
                {
                    lobjRuleConfiguration.ConditionXPath = new Domain.Values.UnvalidatedXPathString(input.ConditionXPath.XPathString);
                }

                if (input.ConditionAxaptaXPath != null)
                {
                    lobjRuleConfiguration.ConditionAxaptaXPath = new Domain.Values.AxaptaXPathString(input.ConditionAxaptaXPath.XPathString);
                }

                

                using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
                using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
                {
                    await _ruleConfigurationRepository.InsertAsync(lobjRuleConfiguration);
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.ApproversUser);
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser);
                    await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleConfiguration, lobjRuleConfiguration => lobjRuleConfiguration.WorkflowDefinitions);
                }
            }

            // Uses the unit of work's tenant if it has one, and otherwise the session's tenant.
            int tenantId = CurrentUnitOfWork?.GetTenantId() ?? AbpSession.GetTenantId();

            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                // Adds every code that matches a stored definition and is not linked yet, then
                // removes linked definitions whose code is absent from the input. Example: linked
                // {A, B}, input {B, C, X}, where X matches no definition. C is added, A removed
                // and B kept, while X is ignored without error.
                foreach (var workflowDefCode in input.WorkflowDefinitions)
                {
                    var workflowDefinition = await _workflowDefinitionRepository.FirstOrDefaultAsync(wd => wd.Code == workflowDefCode);

                    if (!lobjRuleConfiguration.WorkflowDefinitions.Any(wd => wd.Code == workflowDefCode))
                    {
                        if (workflowDefinition != null)
                            lobjRuleConfiguration.WorkflowDefinitions.Add(workflowDefinition);
                    }
                }
                // ToList takes a snapshot of the rows to remove, so the collection is not modified
                // while it is being enumerated.
                var deletedWorkflowDefinitions = lobjRuleConfiguration.WorkflowDefinitions.Where(wd => !input.WorkflowDefinitions.Any(x => x == wd.Code)).ToList();

                foreach (var deletedWorkflowDefinition in deletedWorkflowDefinitions)
                {
                    lobjRuleConfiguration.WorkflowDefinitions.Remove(deletedWorkflowDefinition);
                }

                // Approvers follow the same add-then-remove reconciliation by user Id. With tenant
                // filters off, the TenantId condition is what limits candidates to the current
                // tenant, so ids of other tenants' users are never added.
                foreach (var targetUserId in input.AprobadoresUser)
                {
                    var targetUser = await _userRepository.FirstOrDefaultAsync(u => u.Id == targetUserId && u.TenantId == tenantId);

                    if (!lobjRuleConfiguration.ApproversUser.Any(u => u.Id == targetUserId))
                    {
                        if (targetUser != null)
                            lobjRuleConfiguration.ApproversUser.Add(targetUser);
                    }
                }
                var deletedUsers = lobjRuleConfiguration.ApproversUser.Where(u => !input.AprobadoresUser.Any(x => x == u.Id)).ToList();

                foreach (var deletedUser in deletedUsers)
                {
                    lobjRuleConfiguration.ApproversUser.Remove(deletedUser);
                }

                // Responsible analysts are reconciled the same way. An empty input list removes
                // every linked analyst.
                foreach (var targetUserId in input.ResponsableAnalistaIncumplimientoUser)
                {
                    var targetUser = await _userRepository.FirstOrDefaultAsync(u => u.Id == targetUserId && u.TenantId == tenantId);

                    if (!lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser.Any(u => u.Id == targetUserId))
                    {
                        if (targetUser != null)
                            lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser.Add(targetUser);
                    }
                }
                var deletedResponsableAnalista = lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser.Where(u => !input.ResponsableAnalistaIncumplimientoUser.Any(x => x == u.Id)).ToList();

                foreach (var deletedUser in deletedResponsableAnalista)
                {
                    lobjRuleConfiguration.ResponsablesAnalistasIncumplimientoUser.Remove(deletedUser);
                }
            }

        }

        /// <summary>
        /// RuleConfiguration carries IsDeleted, so ABP marks the row deleted instead of removing
        /// it. RecoverRuleConfiguration reverses this.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task DeleteRuleConfiguration(EntityDto<long> input)
        {
            await _ruleConfigurationRepository.DeleteAsync(input.Id);
        }

        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task RecoverRuleConfiguration(EntityDto<long> input)
        {
            // The SoftDelete filter is off only so GetAsync can find a deleted row, and a missing
            // Id still throws. A row that is not deleted returns untouched. Otherwise the deletion
            // audit fields are cleared and the modifier is stamped, with the change saved by the
            // unit of work.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var entidad = await _ruleConfigurationRepository.GetAsync(input.Id);
                if (!entidad.IsDeleted) return;
                entidad.DeleterUserId = null;
                entidad.DeletionTime = null;
                entidad.LastModificationTime = DateTime.UtcNow;
                entidad.LastModifierUserId = AbpSession.UserId;
                entidad.IsDeleted = false;
            }
        }

        /// <summary>
        /// Only switches IsEnabled off. Re-enabling goes through CreateOrUpdateRuleConfiguration
        /// with IsEnabled set.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task DisableRuleConfiguration(EntityDto<long> input)
        {
            var entity = await _ruleConfigurationRepository.GetAsync(input.Id);
            entity.IsEnabled = false;
        }

        /// <summary>
        /// Approval is delegated to the entity along with the caller's user id. GetUserId needs an
        /// authenticated user, and the separate Alerts.Rule.Approval permission keeps approving
        /// apart from editing.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Approval")]
        [HttpPost]
        public async Task ApproveRuleConfiguration(EntityDto<long> input)
        {
            var entity = await _ruleConfigurationRepository.GetAsync(input.Id);
            entity.Approve(AbpSession.GetUserId());
        }

        /// <summary>
        /// Maps the scalar fields, then replaces the three link collections with user Ids and
        /// workflow definition Codes. These are the same shapes CreateOrUpdateRuleConfiguration
        /// accepts back.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpGet]
        public async Task<RuleConfigurationEditDto> GetRuleConfigurationForEdit(EntityDto<Int64> input)
        {
            var output = new RuleConfigurationEditDto();
            var entity = await _ruleConfigurationRepository.GetAsync(input.Id);
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                ObjectMapper.Map(entity, output);


                await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(entity, entity => entity.ApproversUser);
                await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(entity, entity => entity.ResponsablesAnalistasIncumplimientoUser);
                await _ruleConfigurationRepository.EnsureCollectionLoadedAsync(entity, entity => entity.WorkflowDefinitions);

                output.AprobadoresUser = entity.ApproversUser.Select(x => x.Id).ToList();
                output.ResponsableAnalistaIncumplimientoUser = entity.ResponsablesAnalistasIncumplimientoUser.Select(x => x.Id).ToList();
                output.WorkflowDefinitions = entity.WorkflowDefinitions.Select(x => x.Code).ToList();

            }
            return output;
        }

        /// <summary>
        /// With MayHaveTenant off, SetTenantId pins the remaining tenant filtering to the resolved
        /// id. The text filter matches the fragment in either Name or Description.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<RuleConfigurationDto>> GetRuleConfigurations(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input)
        {
            int tenantId = CurrentUnitOfWork?.GetTenantId() ?? AbpSession.GetTenantId();
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var filteredEntities = _ruleConfigurationRepository.GetAll();

                if (!String.IsNullOrEmpty(input.Name))
                {
                    filteredEntities = filteredEntities.Where(x => x.Name.Contains(input.Name) || x.Description.Contains(input.Name));
                }

                // The filter is switched off before the count and page queries execute, so with
                // ShowDeletedItems both include deleted rows, which each DTO's IsDeleted then
                // marks.
                if (input.ShowDeletedItems && CurrentUnitOfWork != null)
                {
                    CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete);
                }

                // Counting before sorting and paging makes the total cover every matching row, not
                // just the returned page.
                var resultCount = await filteredEntities.CountAsync();

                // Sorting is a Dynamic LINQ string. An empty one defaults to "Name ASC", so PageBy
                // always runs over an ordered query.
                if (string.IsNullOrWhiteSpace(input.Sorting))
                {
                    input.Sorting = $"{nameof(RuleConfiguration.Name)} ASC";
                }

                // PageBy skips and takes according to the input's paging values. For example, a
                // SkipCount of 20 and a MaxResultCount of 10 return rows 21 to 30.
                var dbList = await filteredEntities.OrderBy(input.Sorting).PageBy(input).ToListAsync();

                var result = dbList.Select(x => new RuleConfigurationDto
                {
                    Id = x.Id,
                    TipoRegla = x.TipoRegla,
                    Description = x.Description,
                    Name = x.Name,
                    IsEnabled = x.IsEnabled,
                    IsApproved = x.IsApproved,
                    AprobacionObligatoria = x.AprobacionObligatoria,
                    IsDeleted = x.IsDeleted,
                }).ToList();

                return new PagedResultDto<RuleConfigurationDto>(resultCount, result);
            }
        }

        /// <summary>
        /// Starts an immediate run of one rule for the current tenant and user. Unlike the edit
        /// methods, it needs only the Alerts permission.
        /// </summary>
        [HttpPost]
        public async Task LaunchAuditoriaIncumplimiento(EntityDto<long> input)
        {
            await _auditoriaIncumplimientoJobLauncher.RunManualRuleConfigurationAlertGenerationJob(
                AbpSession.GetTenantId(),
                AbpSession.GetUserId(),
                input.Id);
        }
        #endregion

        #region Programacion

        /// <summary>
        /// Inserts when no stored schedule has input.Id (a null Id matches none) and otherwise
        /// updates in place.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task CreateOrUpdateRuleSchedule(RuleScheduleConfigurationEditInput input)
        {
            RuleScheduleConfiguration lobjRuleScheduleConfiguration;

            if (!await _ruleScheduleConfigurationRepository.AnyAsync(x => x.Id == input.Id))
            {
                lobjRuleScheduleConfiguration = await _ruleScheduleConfigurationRepository.InsertAsync(new RuleScheduleConfiguration(input.Name, input.Description, input.Schedule, input.ExecutionType));
            }
            else
            {
                lobjRuleScheduleConfiguration = await _ruleScheduleConfigurationRepository.GetAsync(input.Id.Value);

                lobjRuleScheduleConfiguration.Name = input.Name;
                lobjRuleScheduleConfiguration.Description = input.Description;
                lobjRuleScheduleConfiguration.Schedule = input.Schedule;
                lobjRuleScheduleConfiguration.ExecutionType = input.ExecutionType;
            }

            int tenantId = CurrentUnitOfWork?.GetTenantId() ?? AbpSession.GetTenantId();
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                await _ruleScheduleConfigurationRepository.InsertOrUpdateAsync(lobjRuleScheduleConfiguration);

            }

            // This first save gives a new schedule its database Id, which the comparison below and
            // the job registration depend on.
            await CurrentUnitOfWork?.SaveChangesAsync();

            // A null list becomes empty, so no rule is relinked. Rules are picked by Name, and
            // rules not listed keep whatever schedule they already had.
            input.RuleConfigurations = input.RuleConfigurations ?? new string[0];

            var selectedRuleConfigurations = _ruleConfigurationRepository.GetAll()
                .Where(x => input.RuleConfigurations.Contains(x.Name));

            // ToList runs the query once before any entity is changed. Rules already on this
            // schedule are skipped, and the rest are moved to it through the navigation property.
            foreach (var objRuleConfiguration in selectedRuleConfigurations.ToList())
            {
                if (objRuleConfiguration.RuleScheduleConfigurationId == lobjRuleScheduleConfiguration.Id) continue;

                objRuleConfiguration.RuleScheduleConfiguration = lobjRuleScheduleConfiguration;
            }

            // The links are saved and the collection is reloaded, so ScheduleRecurringJob receives
            // the schedule with its current rules and the tenant id resolved earlier.
            await CurrentUnitOfWork.SaveChangesAsync();
            await _ruleScheduleConfigurationRepository.EnsureCollectionLoadedAsync(lobjRuleScheduleConfiguration, x => x.RuleConfigurations);
            _alertGenerationJoblauncher.ScheduleRecurringJob(tenantId, lobjRuleScheduleConfiguration);
        }

        /// <summary>
        /// Loads the schedule with its rules and unschedules its job before the row is deleted.
        /// FirstAsync throws for an unknown Id, so in that case nothing is unscheduled or deleted.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task DeleteRuleSchedule(EntityDto<long> input)
        {
            var config = await _ruleScheduleConfigurationRepository.GetAllIncluding(x => x.RuleConfigurations).FirstAsync(x => x.Id == input.Id);
            AlertGenerationJobLauncher.UnscheduleJob(AbpSession.GetTenantId(), config);
            await _ruleScheduleConfigurationRepository.DeleteAsync(input.Id);
        }

        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpPost]
        public async Task RecoverRuleSchedule(EntityDto<long> input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var entidad = await _ruleScheduleConfigurationRepository.GetAsync(input.Id);
                if (!entidad.IsDeleted) return;
                entidad.DeleterUserId = null;
                entidad.DeletionTime = null;
                entidad.LastModificationTime = DateTime.UtcNow;
                entidad.LastModifierUserId = AbpSession.UserId;
                entidad.IsDeleted = false;
            }
        }

        /// <summary>
        /// Returns the stored schedule plus the rule entities whose RuleScheduleConfigurationId
        /// points to it.
        /// </summary>
        [AbpAuthorize("Alerts.Rule.Contributor")]
        [HttpGet]
        public async Task<RuleScheduleConfigurationEditDto> GetRuleScheduleForEdit(EntityDto<Int64> input)
        {
            var output = new RuleScheduleConfigurationEditDto();
            var entity = await _ruleScheduleConfigurationRepository.GetAsync(input.Id);
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                ObjectMapper.Map(entity, output);
                output.RuleConfigurations = (await _ruleConfigurationRepository.GetAllListAsync(x => x.RuleScheduleConfigurationId == input.Id)).ToArray();

            }
            return output;
        }

        /// <summary>
        /// With both tenant filters off, the explicit TenantId condition keeps the list to the
        /// resolved tenant. Search, deleted-item handling, the default Name sort and paging work as
        /// in GetRuleConfigurations.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<RuleScheduleConfigurationDto>> GetRuleSchedules(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                int tenantId = CurrentUnitOfWork?.GetTenantId() ?? AbpSession.GetTenantId();


                var filteredEntities = _ruleScheduleConfigurationRepository.GetAll()
                .Where(e => e.TenantId == tenantId);

                if (!String.IsNullOrEmpty(input.Name))
                {
                    filteredEntities = filteredEntities.Where(x => x.Name.Contains(input.Name) || x.Description.Contains(input.Name));
                }

                if (input.ShowDeletedItems && CurrentUnitOfWork != null)
                {
                    CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete);
                }

                var resultCount = await filteredEntities.CountAsync();

                if (string.IsNullOrWhiteSpace(input.Sorting))
                {
                    input.Sorting = $"{nameof(RuleScheduleConfiguration.Name)} ASC";
                }

                var dbList = await filteredEntities.OrderBy(input.Sorting).PageBy(input).ToListAsync();

                var result = dbList.Select(x => new RuleScheduleConfigurationDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    Description = x.Description,
                    Schedule = x.Schedule,
                    ExecutionType = x.ExecutionType,
                    IsDeleted = x.IsDeleted,
                }).ToList();

                return new PagedResultDto<RuleScheduleConfigurationDto>(resultCount, result);
            }
        }

        /// <summary>
        /// Runs alert generation at once for the schedule's Id and ExecutionType under the session
        /// tenant, without waiting for the recurring trigger.
        /// </summary>
        [HttpPost]
        public async Task LaunchAlertGenerationBackgroundJob(EntityDto<long> input)
        {
            var launchRuleScheduleConfiguration = await _ruleScheduleConfigurationRepository.GetAllIncluding(x => x.RuleConfigurations).Where(x => x.Id == input.Id).FirstOrDefaultAsync();

            _alertGenerationJoblauncher.MonitorTerceroRuleScheduleConfigurationBackgroundJobNow(AbpSession.TenantId, launchRuleScheduleConfiguration.Id, launchRuleScheduleConfiguration.ExecutionType);
        }

        

        #endregion

        #region Reporte

        /// <summary>
        /// The alert's report as a PDF kept in the temp file cache (fetched at /api/File/DownloadTempFile): the alert,
        /// the customer's earlier alerts of its configuration, the customer with its addresses and the companies of its
        /// corporate structure, and the alert's workflow with its jobs and attachments.
        /// </summary>
        [HttpGet]
        public async Task<FileDto> GetAlertReport(EntityDto<long> input)
        {
            var context = await DbContextProvider.GetDbContextAsync();
            // A missing alert raises a localized user-facing error. The customer lookup uses
            // FirstAsync, so a missing customer row throws.
            var alert = await context.Alerts.FirstOrDefaultAsync(a => a.Id == input.Id) ?? throw new UserFriendlyException(L("NoExisteEntidad"));
            var customer = await context.Customers.FirstAsync(c => c.Id == alert.CustomerId);
            // The workflow instance may be absent, in which case the attachment list below falls
            // back to empty.
            var instance = await context.WorkflowInstances.Include(i => i.Attachments).FirstOrDefaultAsync(i => i.Id == alert.WorkflowInstanceId);
            // Joins structure rows of the customer's person to the customer whose Id equals
            // EmpresaPersonaId. That customer's BusinessName becomes RazonSocial on each mapped
            // entry.
            var companies = await (from cs in context.CorporateStructure
                                   from c in context.Customers
                                   where cs.PersonId == customer.PersonId && cs.EmpresaPersonaId == c.Id
                                   select new { Structure = cs, c.BusinessName }).ToListAsync();
            // History keeps the same customer's alerts from the same rule configuration with a
            // smaller Id. For alert 42 it would include 17 and 30, but not 42 or 55. Jobs come in
            // CreationTime order.
            var model = new AlertReportModel
            {
                Alert = ObjectMapper.Map<AlertDto>(alert),
                History = ObjectMapper.Map<List<AlertDto>>(await context.Alerts.Where(a => a.CustomerId == alert.CustomerId && a.RuleConfigurationId == alert.RuleConfigurationId && a.Id < alert.Id).ToListAsync()),
                Attachments = instance?.Attachments.Select(a => new AlertAttachmentDto { FileName = a.FileName }).ToList() ?? new List<AlertAttachmentDto>(),
                Customer = ObjectMapper.Map<CustomerDto>(customer),
                Domicilios = ObjectMapper.Map<List<DomicilioDto>>(await context.Domicilios.Where(d => d.PersonId == customer.PersonId).ToListAsync()),
                CorporateStructure = companies.Select(x =>
                {
                    var company = ObjectMapper.Map<CorporateStructureDto>(x.Structure);
                    company.RazonSocial = x.BusinessName;
                    return company;
                }).ToList(),
                WorkflowInstance = ObjectMapper.Map<WorkflowInstanceDto>(instance),
                Jobs = ObjectMapper.Map<List<JobDto>>(await context.Jobs.Where(j => j.WorkflowInstanceID == alert.WorkflowInstanceId).OrderBy(j => j.CreationTime).ToListAsync())
            };

            // The builder receives the tenant's logo path, its TimeZone setting and the model, and
            // returns the PDF bytes. The file at logoPath is deleted once the builder returns.
            int tenantId = AbpSession.GetTenantId();
            var logoPath = TenantSettingsHelper.GetLogoPath(tenantId);
            var pdf = _alertReportBuilderService.BuildReport(tenantId, logoPath, await SettingManager.GetSettingValueAsync(TimingSettingNames.TimeZone), model);
            File.Delete(logoPath);

            // The file is named after the alert Id, for example Alerta-42.pdf, and the bytes are
            // cached under its token. Only the FileDto goes back to the caller.
            var file = new FileDto($"Alerta-{alert.Id}.pdf", FileDto.MimeTypes.ApplicationPdf);
            _tempFileCacheManager.SetFile(file.FileToken, pdf);
            return file;
        }

        #endregion

    }
}
