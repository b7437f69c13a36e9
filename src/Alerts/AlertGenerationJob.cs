/*
 * Runs alert generation for one rule configuration as a tenant background job. ExecuteAsync reads
 * the configuration id from the job arguments and opens a non-transactional unit of work.
 * ExecuteAlertGenerationConfigurations then finds the schedule configuration that holds that rule
 * and records any failure in AlertSystemLogs. ExecuteAlertGenerationConfiguration selects the
 * customers to process, calls the alert generation service once per customer, logs each run, and
 * finally writes the schedule configuration's values back. Each step sets the tenant filter on the
 * current unit of work before it uses the context.
 */
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Json;
using Abp.MultiTenancy;
using Abp.Threading;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Localization.SourceFiles;
using Peltafen.Compliance.Logging.Dto;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Alerts
{
    [MultiTenancySideAttribute(MultiTenancySides.Tenant)]
    public partial class AlertGenerationJob : AgentAsyncBackgroundJobBase<JobArgs>, ITransientDependency
    {
        #region Task Name
        public new const string TaskName = "AlertJob";
        #endregion

        #region Arg names
        public const string RecurringJobIdArgName = "RecurringJobId";
        public const string ConfigurationIdArgName = "ConfigurationId";
        #endregion

        #region Execute
        /// <summary>
        /// Exceptions of the three handled kinds end here and do not fail the job; any other
        /// exception type propagates to the job runner. Failures for a single id are caught and
        /// logged inside ExecuteAlertGenerationConfigurations, so they do not reach here.
        /// </summary>
        public async override Task ExecuteAsync(JobArgs args)
        {
            var alarmTimer = new Stopwatch();
            alarmTimer.Start();

            object outcome = null;

            try
            {
                await ExecuteAlertGenerationPerTenant(args);
            }
            catch (UserFriendlyException ufex)
            {
                outcome = new { UserFriendlyException = new { ufex.Message, ufex.Details } };
            }
            catch (ValidationException va)
            {
                outcome = new { ValidationException = va.ValidationErrors };
            }
            catch (PeltafenComplianceException wcex)
            {
                outcome = new { VeldelorException = new { wcex.Message, wcex.Details } };
            }

            alarmTimer.Stop();
        }
        #endregion

        #region Private methods
        private async Task ExecuteAlertGenerationPerTenant(JobArgs args)
        {
            // A job carries a single rule configuration id, which is wrapped in a one-element
            // array for the loop in ExecuteAlertGenerationConfigurations.
            long ruleConfigurationId = Convert.ToInt64(args.GetArgumentValue(ConfigurationIdArgName));

            var ruleConfigurations = new long[] { ruleConfigurationId };

            using (var uow = UnitOfWorkManager.Begin(new UnitOfWorkOptions { IsTransactional = false }))
            {
                // The call is synchronous, so the unit of work completes only after every id has
                // been processed and its log rows saved.
                ExecuteAlertGenerationConfigurations(args.TenantId, ruleConfigurations);
                await uow.CompleteAsync();
            }
        }
        #endregion

        #region Execute alert generation configurations

        [UnitOfWork(isTransactional: false)]
        private void ExecuteAlertGenerationConfigurations(int? tenantId, long[] ruleConfigurationIds)
        {
            // Sets the tenant filter for the queries below and restores the previous tenant when
            // disposed.
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            using (var dbcontext = _dbContextProvider.GetDbContext())
            {
                // Each id is handled on its own: a failure for one is logged and the loop moves on
                // to the next.
                for (int i = 0; i < ruleConfigurationIds.Length; i++)
                {
                    var rcId = ruleConfigurationIds[i];

                    // A blank instance is assigned first so the catch blocks can read config.Id;
                    // if the lookup throws or finds nothing, the log records Id of the blank instance.
                    RuleScheduleConfiguration config = new RuleScheduleConfiguration();
                    // The finally block saves after every id, whether it succeeded or failed, so
                    // the log row for one id is written before the next id starts.
                    try
                    {
                        // Get the schedule configuration of the rule configuration
                        config = dbcontext.RuleScheduleConfigurations.Include(e => e.RuleConfigurations).AsNoTracking()
                            .FirstOrDefault(e => e.RuleConfigurations.Any(r => r.Id == rcId)) ?? config;

                        // The tenant id serves both as the data tenant and as the tenant of the
                        // user stamped on the configuration. LastRunByUser is the user the run is
                        // charged to, and LastRun is passed in so it can be restored afterwards.
                        ExecuteAlertGenerationConfiguration(tenantId, config.LastRun, tenantId, config.LastRunByUser, config, config.RuleConfigurations.FirstOrDefault(r => r.Id == rcId));
                    }
                    catch (UserFriendlyException ufex)
                    {
                        // Each catch adds one log row with a fresh id, the configuration id (the
                        // blank instance's Id when none was found), and the exception's message
                        // and details; details fall back to N/A when null.
                        dbcontext.AlertSystemLogs.Add(new AlertSystemLog(CurrentUnitOfWork.GetTenantId(), Guid.NewGuid().ToString(), null, config.Id, null, "Configuración manual", "UserFriendlyException", ufex.Message, ufex.Details ?? "N/A"));
                    }
                    catch (ValidationException va)
                    {
                        // Validation errors are stored as JSON in the details column, under a
                        // fixed message.
                        dbcontext.AlertSystemLogs.Add(new AlertSystemLog(CurrentUnitOfWork.GetTenantId(), Guid.NewGuid().ToString(), null, config.Id, null, "Configuración manual", "ValidationException", "ValidationErrors", va.ValidationErrors.ToJsonString()));
                    }
                    catch (PeltafenComplianceException wcex)
                    {
                        dbcontext.AlertSystemLogs.Add(new AlertSystemLog(CurrentUnitOfWork.GetTenantId(), Guid.NewGuid().ToString(), null, config.Id, null, "Configuración manual", "PeltafenComplianceException", wcex.Message, wcex.Details ?? "N/A"));
                    }
                    catch (Exception exc)
                    {
                        // Any other exception type is logged with its type name and its full
                        // ToString text, stack trace included.
                        dbcontext.AlertSystemLogs.Add(new AlertSystemLog(CurrentUnitOfWork.GetTenantId(), Guid.NewGuid().ToString(), null, config.Id, null, "Configuración manual", exc.GetType().Name, exc.Message, exc.ToString()));
                    }
                    finally { dbcontext.SaveChanges(); }
                }
            }
        }

        [UnitOfWork(isTransactional: false)]
        private void ExecuteAlertGenerationConfiguration(int? tenantId,
   DateTime? initialLastRun,
   int? currentUserTenantId,
   long currentUserId,
   RuleScheduleConfiguration config, RuleConfiguration simpleConfig)
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            using (var dbcontext = _dbContextProvider.GetDbContext())
            using (var ds = new SqlServerApi(_peltafenComplianceConnection))
            {
                // Prefers the rule as found inside the configuration and falls back to the passed
                // rule. When both are missing, the run stops with a UserFriendlyException, which
                // the caller logs.
                var rule = config?.RuleConfigurations.FirstOrDefault(e => e.Id == simpleConfig?.Id)
                   ?? simpleConfig
                   ?? throw new UserFriendlyException("ju");

                // When either id is set, only customers linked to those employees are processed.
                var empl = new int?[] { rule.SupervisedEntity, rule.EmployeeSupervised }.Where(e => e != null).ToList();

                // With employee filters, each linked customer id goes into EmpresaPersonaId.
                // Without them, every customer that appears in the corporate structure is taken as
                // PersonId. The join yields one item per matching corporate-structure row, so a
                // customer with two rows is processed twice.
                var items = empl.Any() ? dbcontext.CustomerEmployeeRels.Where(e => empl.Contains(e.EmployeeId))
                    .Select(e => new ItemId { EmpresaPersonaId = e.CustomerId }).ToArray()
                    : (from cs in dbcontext.CorporateStructure
                       join c in dbcontext.Customers on cs.EmpresaPersonaId equals c.Id
                       select new ItemId
                       {
                           PersonId = c.Id,
                           EmpresaPersonaId = null,
                           SucursalPersonaId = null
                       }
                    ).ToArray();

                // Items run in order. The first exception rethrown below stops the remaining items
                // and skips the configuration update, and the caller logs it.
                foreach (var i in items)
                {
                    // Create execution id
                    var executionGuid = Guid.NewGuid().ToString();
                    // A fresh, empty diagnostic for each item; it is attached to that item's log
                    // entry after the run.
                    var diagnostic = new BusinessDiagnostic();

                    try
                    {
                        // tenantId.Value throws InvalidOperationException when the tenant id is
                        // null. The rule is converted to its DTO again for every item.
                        _alertGenerationService.ExecuteAlertGenerationProcess(ds, ToRuleConfigurationDto(dbcontext, rule), tenantId.Value, currentUserId, executionGuid, i.PersonId, i.EmpresaPersonaId, i.SucursalPersonaId, null, null);

                        // Falls back to entity id 0 when no customer has this PersonId.
                        var entityId = dbcontext.Customers.Find(i.PersonId)?.EntityId ?? 0;

                        _logService.Log(
                            LoggingDto.OfType("M_Alerta", entityId)
                            .From(nameof(AlertGenerationJob))
                            .With(Localize("CorreoLaboralGenerado"))
                            .WithDiagnostics(diagnostic));
                    }
                    catch (ValidationException va)
                    {
                        // ValidationException is rethrown unchanged and skips the console output
                        // below.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Writes the full exception to standard output, then rethrows it
                        // unchanged.
                        Console.WriteLine(ex.ToString());
                        throw;
                    }
                    finally
                    {
                        if (config != null)
                        {
                            // Restores LastRun to the value read before the run, so the SetValues
                            // below writes that value back whatever happened to it during the
                            // item.
                            config.LastRun = initialLastRun;
                        }
                    }
                }

                // Update configuration
                if (config != null)
                {
                    // Loads a tracked row, because config came from a no-tracking query in the
                    // caller. SetValues copies config's scalar values onto it, and SetTenantUser
                    // stamps the tenant and user before saving.
                    var c = dbcontext.RuleScheduleConfigurations.FirstOrDefault(e => e.Id == config.Id);
                    dbcontext.Entry(c).CurrentValues.SetValues(config);
                    dbcontext.SetTenantUser(c, currentUserTenantId, currentUserId);
                    dbcontext.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Identifies one customer to process; SucursalPersonaId is null in both queries above.
        /// </summary>
        private class ItemId
        {
            public long PersonId { get; set; }
            public int? EmpresaPersonaId { get; set; }
            public int? SucursalPersonaId { get; set; }
        }

        #endregion
    }
}
