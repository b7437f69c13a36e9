/*
 * Turns a LoggingDto into one alert system log row and inserts it through the repository.
 */
using System;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Json;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Logging.Dto;

namespace Peltafen.Compliance.Logging
{
    /// <summary>
    /// Writes business log lines into the alert system's log.
    /// </summary>
    public class LogService : DomainService, ITransientDependency
    {
        private readonly IRepository<AlertSystemLog, long> _alertSystemLogRepository;

        public LogService(IRepository<AlertSystemLog, long> alertSystemLogRepository)
        {
            _alertSystemLogRepository = alertSystemLogRepository;
        }

        public void Log(LoggingDto log)
        {
            // The tenant comes from the current unit of work and is null when there is none. Each
            // row gets a fresh GUID string. Diagnostics are stored as JSON, or as null when
            // absent.
            _alertSystemLogRepository.Insert(new AlertSystemLog(CurrentUnitOfWork?.GetTenantId(), Guid.NewGuid().ToString(), null, null, log.EntityId, log.Origin, log.Type, log.Message, log.Diagnostics?.ToJsonString()));
        }
    }
}
