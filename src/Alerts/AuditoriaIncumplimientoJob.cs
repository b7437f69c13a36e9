/*
 * Runs, as a tenant background job, the sensitive-indicator generation and then the non-compliance
 * audit for one rule configuration. ExecuteAsync reads the configuration id, calls
 * ProcesarIndicadorSensible and then EjecutaAuditoriaIncumplimientoClientes with the job's user.
 * It logs an error whenever it does not reach the end. Both steps resolve the same app service
 * from the job's container.
 */
using Abp.Domain.Uow;
using Abp.Json;
using Abp.UI;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.People.CatIndicadorSensible;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Alerts
{
    [Abp.MultiTenancy.MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class AuditoriaIncumplimientoJob : AgentAsyncBackgroundJobBase<JobArgs>, Abp.Dependency.ITransientDependency
    {
        #region Task Name
        public new const string TaskName = "AuditoriaIncumplimientoJob";
        #endregion

        #region Arg names
        public const string ConfigurationIdArgName = "ConfigurationId";
        public const string NotifySuccessArgName = "NotifySuccess";
        #endregion

        #region Execute
        public async override Task ExecuteAsync(JobArgs args)
        {
            var alarmTimer = new Stopwatch();
            alarmTimer.Start();

            object outcome = null;

            try
            {
                // Convert.ToInt64 always yields a value, so ruleId is never null here although its
                // type allows it.
                long? ruleId = Convert.ToInt64(args.GetArgumentValue(ConfigurationIdArgName));
                // The generation result is not checked here. A status other than 1 is only logged
                // inside, and the audit still runs.
                ProcesarIndicadorSensible(args.TenantId, ruleId);

                // args.UserId.Value throws InvalidOperationException when the job has no user;
                // that type is not among the catches and propagates.
                await EjecutaAuditoriaIncumplimientoClientes(args.UserId.Value, ruleId);
                outcome = "OK";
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

            // outcome is OK only when both steps returned; the audit step logs its own errors, so
            // those still leave OK. Otherwise the captured exception data is serialized to JSON in
            // the error log.
            if (!"OK".Equals(outcome))
            {
                logger.Error($"{TaskName}: {outcome.ToJsonString()}");
            }
        }
        #endregion

        private IndicadorSensibleReporteGenerado ProcesarIndicadorSensible(int? tenantId, long? ruleConfigurationId)
        {
            IndicadorSensibleReporteGenerado result;
            var ReporteGeneradoService = _hangfireIoCContainer.GetService<CatIndicadorSensibleAppService>();

            result = ReporteGeneradoService.ExecuteIndicadorSensibleGeneration(tenantId, ruleConfigurationId);

            // A status other than 1 produces two error log entries; the result is returned either
            // way.
            if (result.Status != 1)
            {
                logger.Error("No fue posible procesar el indicador sensible");
                logger.Error(result.Message.ToString());
            }
            return result;
        }

        #region Private methods
        async Task EjecutaAuditoriaIncumplimientoClientes(long? userId, long? ruleId)
        {
            try
            {
                using (var uow = _unitOfWorkManager.Begin())
                {
                    var clienteService = _hangfireIoCContainer.GetService<CatIndicadorSensibleAppService>();
                    // The audit date is today's local date with no time part.
                    var fechaAuditoria = DateTime.Today;
                    await clienteService.GeneraAuditoriaReporteIncumplimiento(fechaAuditoria, ruleId);
                    // The unit of work completes only after the report generation finishes. Any
                    // exception skips it and is logged below without being rethrown.
                    await uow.CompleteAsync();

                    logger.Info("Termina todos los procesos de Auditoria de Incumplimiento");

                }
            }
            catch (Exception ex)
            {
                logger.Error("Ocurrió un error durante el proceso de Auditoria de Incumplimiento.", ex);
            }
        }
        #endregion

        #region Class routines
        private class AlertData
        {
            public long AlertId { get; set; }
            public DateTime ExpirationDate { get; set; }
        }
        #endregion
    }
}
