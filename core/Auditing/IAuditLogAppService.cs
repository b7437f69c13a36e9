/*
 * Contract for reading audit data: paged audit logs and entity changes, their Excel exports as
 * files, the entity types that keep history, and the property changes within one entity change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Auditing.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Auditing
{
    public interface IAuditLogAppService : IApplicationService
    {
        Task<PagedResultDto<AuditLogListDto>> GetAuditLogs(GetAuditLogsInput input);

        Task<FileDto> GetAuditLogsToExcel(GetAuditLogsInput input);

        List<NameValueDto> GetEntityHistoryObjectTypes();

        Task<PagedResultDto<EntityChangeListDto>> GetEntityChanges(GetEntityChangeInput input);

        Task<PagedResultDto<EntityChangeListDto>> GetEntityTypeChanges(GetEntityTypeChangeInput input);

        Task<FileDto> GetEntityChangesToExcel(GetEntityChangeInput input);

        /// <summary>
        /// Takes the EntityChangeId of a change row and returns that change's property changes.
        /// </summary>
        Task<List<EntityPropertyChangeDto>> GetEntityPropertyChanges(long entityChangeId);
    }
}
