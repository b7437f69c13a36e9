/*
 * Lets callers discover and query the registered audit statistics services. The listing method
 * returns every service except the one named AuditingStatsName, with display text looked up from
 * localization. The stats method finds one service by name, fetches its stats for the current
 * session's tenant and adds the same localized text. Failures in the stats path are logged and
 * replaced by a placeholder.
 */
using Abp.Authorization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Auditing.Dto;

namespace Peltafen.Compliance.Auditing
{
    public partial class AuditingApplicationService : ComplianceAppServiceBase, IAuditingApplicationService
    {
        /// <summary>
        /// Возвращает список имен сервисов аудита
        /// </summary>
        public Task<AuditingHubDto> GetAuditingStatsServiceNames()
        {
            // Localization keys are the service name plus a suffix, so a service named Users reads
            // UsersTitle, UsersDescription, UsersImageUrl and UsersLinkUrl.
            return Task.FromResult(
                new AuditingHubDto() {
                    AuditingStatsServices = _auditingStatsServices
                        .Where(x => x.ServiceName != AuditingStatsName)  // Исключая самого себя
                                                                         // Инициализируем данными локализации
                        .Select(x=>new AuditingStatsServiceInfo() {
                            ServiceName = x.ServiceName,
                            Title = L(x.ServiceName + "Title"),
                            Description = L(x.ServiceName + "Description"),
                            ImageUrl = L(x.ServiceName + "ImageUrl"),
                            LinkUrl = L(x.ServiceName + "LinkUrl")
                        })
                        .OrderBy(x=>x.Order)  // Сортируем по порядку
                        .ToList() 
                }
            );
        }

        /// <summary>
        /// Возвращает статистику сервиса по имени
        /// </summary>
        public async Task<AuditingStats> GetAuditingStats(string serviceName)
        {
            try
            {
                // First throws when no service has this name; that exception, like any from the
                // fetch below, is caught and logged instead of reaching the caller.
                var svc = _auditingStatsServices.First(x => x.ServiceName == serviceName);
                AuditingStats stats = await svc.GetStatsAsync(AbpSession.TenantId);
                stats.ServiceName = svc.ServiceName;
                stats.Title = L(svc.ServiceName + "Title");
                stats.Description = L(svc.ServiceName + "Description");
                stats.ImageUrl = L(svc.ServiceName + "ImageUrl");
                stats.LinkUrl = L(svc.ServiceName + "LinkUrl");
                return stats;
            }
            catch(Exception exc)
            {
                Logger.Info(exc.Message);
            }
            // Callers get this placeholder, with no localized text, whenever the lookup or fetch
            // failed.
            return new AuditingStats() { ServiceName = "Игнорированный" };
        }
    }
}
