/*
 * Serves the audit-log and entity-history screens with filtered, paged lists of audit logs and
 * entity changes, Excel exports of both, property-level change details, and the list of object
 * types offered for entity history. Each list and its export share one private query builder, so a
 * screen and its file apply the same filters. The builders left-join users so that rows with no
 * user still appear, and carry each pair as AuditLogAndUser or EntityChangeAndUser. Paged methods
 * count the filtered query first, then sort newest first and page. Exports sort the same way but
 * load every matching row. Converters then turn the joined rows into DTOs and fill in user,
 * impersonator and tenant names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Configuration.Startup;
using Abp.Domain.Repositories;
using Abp.EntityHistory;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Auditing.Dto;
using Peltafen.Compliance.Auditing.Exporting;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Auditing
{
    /// <summary>
    /// Calls to this service are not themselves audited, and every method needs the
    /// Pages.Administration.AuditLogs permission.
    /// </summary>
    [DisableAuditing]
    [AbpAuthorize("Pages.Administration.AuditLogs")]
    public class AuditLogAppService : ComplianceAppServiceBase, IAuditLogAppService
    {

        private readonly IRepository<AuditLog, long> _auditLogRepository;
        private readonly IRepository<User, long> _userRepository;
        private readonly IAuditLogListExcelExporter _auditLogListExcelExporter;
        private readonly INamespaceStripper _namespaceStripper;
        private readonly IAbpStartupConfiguration _abpStartupConfiguration;
        private readonly IRepository<EntityChange, long> _entityChangeRepository;
        private readonly IRepository<EntityChangeSet, long> _entityChangeSetRepository;
        private readonly IRepository<EntityPropertyChange, long> _entityPropertyChangeRepository;

        public AuditLogAppService(
            IRepository<AuditLog, long> auditLogRepository,
            IRepository<User, long> userRepository,
            IAuditLogListExcelExporter auditLogListExcelExporter,
            INamespaceStripper namespaceStripper,
            IRepository<EntityChange, long> entityChangeRepository, 
            IRepository<EntityChangeSet, long> entityChangeSetRepository, 
            IRepository<EntityPropertyChange, long> entityPropertyChangeRepository, 
            IAbpStartupConfiguration abpStartupConfiguration)
        {
            _auditLogRepository = auditLogRepository;
            _userRepository = userRepository;
            _auditLogListExcelExporter = auditLogListExcelExporter;
            _namespaceStripper = namespaceStripper;
            _entityChangeRepository = entityChangeRepository;
            _entityChangeSetRepository = entityChangeSetRepository;
            _entityPropertyChangeRepository = entityPropertyChangeRepository;
            _abpStartupConfiguration = abpStartupConfiguration;
        }

        public async Task<PagedResultDto<AuditLogListDto>> GetAuditLogs(GetAuditLogsInput input)
        {
            
            // Only builds the filtered query; nothing reaches the database until CountAsync and
            // ToListAsync below.
            var query = CreateAuditLogAndUsersQuery(input);

            // Counted before PageBy so the total covers all matches: 250 matching logs with a page
            // size of 10 still report 250 while returning 10 rows.
            var resultCount = await query.CountAsync();
            // Ordering before PageBy gives skip and take a fixed order, so consecutive pages
            // neither overlap nor skip rows.
            var results = await query
                .OrderByDescending(q => q.AuditLog.ExecutionTime)
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<AuditLogListDto>(resultCount, results.Select(ConvertAuditLogAndUserToAuditLogListDto).ToList());
        }

        /// <summary>
        /// Uses the same filters and newest-first order as GetAuditLogs but has no paging, so the
        /// file holds every matching log.
        /// </summary>
        public async Task<FileDto> GetAuditLogsToExcel(GetAuditLogsInput input)
        {
            var auditLogs = await CreateAuditLogAndUsersQuery(input)
                .OrderByDescending(q => q.AuditLog.ExecutionTime)
                .ToListAsync();

            var dtos = auditLogs.Select(ConvertAuditLogAndUserToAuditLogListDto).ToList();

            return _auditLogListExcelExporter.ExportToFile(dtos);
        }

        public List<NameValueDto> GetEntityHistoryObjectTypes()
        {

            // Gathers every type from two assemblies, the one holding OrganizationUnit and the one
            // holding IsTenantAvailableInput. It keeps only types marked with
            // RemoteServiceAttribute and returns each as full name (key) and short name (value).
            return typeof(Abp.Organizations.OrganizationUnit).Assembly.GetTypes()
                .Concat(typeof(Compliance.Authorization.Accounts.Dto.IsTenantAvailableInput).Assembly.GetTypes())
                .Select(t =>
                    {
                        var remoteServiceAttribute = t.GetCustomAttributes(typeof(RemoteServiceAttribute)).FirstOrDefault();
                        if (remoteServiceAttribute != null)
                        {
                            return new
                            {
                                key = t.FullName,
                                value = t.Name
                            };
                        }

                        // Null marks a type without the attribute, and the Where below drops it.
                        return null;
                    }
                )
                .Where(e => e != null)
                .Select(e => new NameValueDto(e.key, e.value))
                .ToList();
        }

        /// <summary>
        /// Follows the same count-then-order-then-page pattern as GetAuditLogs, with its filters
        /// built by CreateEntityChangesAndUsersQuery.
        /// </summary>
        public async Task<PagedResultDto<EntityChangeListDto>> GetEntityChanges(GetEntityChangeInput input)
        {
            var query = CreateEntityChangesAndUsersQuery(input);

            var resultCount = await query.CountAsync();
            var results = await query
                .OrderByDescending(q => q.EntityChange.ChangeTime)
                .PageBy(input)
                .ToListAsync();

            var entityChangeListDtos = ConvertToEntityChangeListDtos(results);

            return new PagedResultDto<EntityChangeListDto>(
                resultCount,
                entityChangeListDtos
            );
        }

        /// <summary>
        /// Builds its own query instead of calling CreateEntityChangesAndUsersQuery, and its
        /// filters differ. An EntityTypeFullName of "*" means any type. EntityTypeFullName and
        /// EntityId are skipped only when null, so an empty string still filters.
        /// </summary>
        public async Task<PagedResultDto<EntityChangeListDto>> GetEntityTypeChanges(GetEntityTypeChangeInput input)
        {
            // Each change is joined to its change set to reach the UserId, then left-joined to
            // users, so a change set with no user keeps its row with User null.
            var query = from changes in _entityChangeRepository.GetAll()
                join changeSets in _entityChangeSetRepository.GetAll()
                    on changes.EntityChangeSetId equals changeSets.Id
                join users in _userRepository.GetAll()
                    on changeSets.UserId equals (long?)users.Id into usersJoined
                from user in usersJoined.DefaultIfEmpty()
                select new EntityChangeAndUser
                {
                    EntityChange = changes,
                    User = user
                };

            if (input.FromTimestamp != null)
            {
                query = from q in query
                    where (q.EntityChange.ChangeTime >= input.FromTimestamp)
                    select q;
            }

            if (input.ToTimestamp != null)
            {
                query = from q in query
                    where (q.EntityChange.ChangeTime <= input.ToTimestamp)
                    select q;
            }

            if (input.EntityChangeType != null)
            {
                query = from q in query
                    where (q.EntityChange.ChangeType == input.EntityChangeType)
                    select q;
            }

            if (input.UserId != null)
            {
                // Once this filter applies, rows whose change set has no user can no longer match.
                query = from q in query
                    where q.User.Id == input.UserId
                    select q;
            }

            if (input.UserName != null)
            {
                query = from q in query
                    where q.User.UserName == input.UserName
                    select q;
            }

            // Example: null or "*" leaves the type unfiltered, while "X.Y.Order" keeps only
            // changes whose type name is exactly that string.
            if ((input.EntityTypeFullName != null) && (input.EntityTypeFullName != "*"))
            {
                query = from q in query
                    where q.EntityChange.EntityTypeFullName == input.EntityTypeFullName
                    select q;
            }

            var entityId = input.EntityId;
            if (entityId != null)
            {
                query = from q in query
                    where q.EntityChange.EntityId == entityId
                    select q;
            }

            var resultCount = await query.CountAsync();
            var results = await query
                .OrderByDescending(q => q.EntityChange.ChangeTime)
                .PageBy(input)
                .ToListAsync();

            var entityChangeListDtos = ConvertToEntityChangeListDtos(results);

            return new PagedResultDto<EntityChangeListDto>(
                resultCount,
                entityChangeListDtos
            );
        }

        /// <summary>
        /// Exports every matching entity change newest first, without paging, through the exporter
        /// overload for EntityChangeListDto.
        /// </summary>
        public async Task<FileDto> GetEntityChangesToExcel(GetEntityChangeInput input)
        {
            var entityChanges = await CreateEntityChangesAndUsersQuery(input)
                .OrderByDescending(q => q.EntityChange.ChangeTime)
                .ToListAsync();


            return _auditLogListExcelExporter.ExportToFile(ConvertToEntityChangeListDtos(entityChanges));
        }

        /// <summary>
        /// Returns the stored original and new values of each property touched by one entity
        /// change; an id with no property changes gives an empty list.
        /// </summary>
        public async Task<List<EntityPropertyChangeDto>> GetEntityPropertyChanges(long entityChangeId)
        {
            var entityPropertyChanges = await _entityPropertyChangeRepository.GetAll()
                .Where(epc => epc.EntityChangeId == entityChangeId)
                .ToListAsync();

            return entityPropertyChanges.Select(epc => new EntityPropertyChangeDto
            {
                Id = epc.Id,
                NewValue = epc.NewValue,
                OriginalValue = epc.OriginalValue,
                PropertyName = epc.PropertyName,
                PropertyTypeFullName = epc.PropertyTypeFullName
            }).ToList();
        }

        #region Private methods

        private IQueryable<AuditLogAndUser> CreateAuditLogAndUsersQuery(GetAuditLogsInput input)
        {
            // Every filter sits in one where clause and turns itself off when its input is null,
            // so all filters go into a single query. HasException true keeps logs with a non-empty
            // exception, false keeps those whose exception is null or empty, and null keeps all.
            // UserName, ServiceName and MethodName match as substrings. Date and duration bounds
            // are inclusive.
            return from auditLog in _auditLogRepository.GetAll()
                   join user in _userRepository.GetAll()
                   on auditLog.UserId equals (long?)user.Id into userJoin
                   from joinedUser in userJoin.DefaultIfEmpty()
                   where (input.HasException == true && auditLog.Exception != null && auditLog.Exception != "")
                       || (input.HasException == false && (auditLog.Exception == null || auditLog.Exception == ""))
                       || input.HasException == null
                   where (input.StartDate == null || auditLog.ExecutionTime >= input.StartDate)
                       && (input.EndDate == null || auditLog.ExecutionTime <= input.EndDate)
                       && (input.UserName == null || joinedUser.UserName.Contains(input.UserName))
                       && (input.ServiceName == null || auditLog.ServiceName.Contains(input.ServiceName))
                       && (input.MethodName == null || auditLog.MethodName.Contains(input.MethodName))
                       && (input.MinExecutionDuration == null || auditLog.ExecutionDuration >= input.MinExecutionDuration)
                       && (input.MaxExecutionDuration == null || auditLog.ExecutionDuration <= input.MaxExecutionDuration)
                   select new AuditLogAndUser { AuditLog = auditLog, User = joinedUser };
        }

        /// <summary>
        /// Adds each entity-change filter only when its input is set. UserName matches exactly
        /// here, unlike the substring match for audit logs. EntityTypeFullName and EntityId are
        /// ignored when null, empty or whitespace.
        /// </summary>
        private IQueryable<EntityChangeAndUser> CreateEntityChangesAndUsersQuery(GetEntityChangeInput input)
        {
            var query = from changes in _entityChangeRepository.GetAll()
                        join changeSets in _entityChangeSetRepository.GetAll()
                            on changes.EntityChangeSetId equals changeSets.Id
                        join users in _userRepository.GetAll()
                            on changeSets.UserId equals (long?)users.Id into usersJoined
                        from u in usersJoined.DefaultIfEmpty()
                        select new EntityChangeAndUser
                        {
                            EntityChange = changes,
                            User = u
                        };

            if (input.FromTimestamp != null)
            {
                query = from q in query
                        where (q.EntityChange.ChangeTime >= input.FromTimestamp)
                        select q;
            }

            if (input.ToTimestamp != null)
            {
                query = from q in query
                        where (q.EntityChange.ChangeTime <= input.ToTimestamp)
                        select q;
            }

            if (input.EntityChangeType != null)
            {
                query = from q in query
                        where (q.EntityChange.ChangeType == input.EntityChangeType)
                        select q;
            }

            if (input.UserId != null)
            {
                query = from q in query
                        where q.User.Id == input.UserId
                        select q;
            }

            if (input.UserName != null)
            {
                query = from q in query
                        where q.User.UserName == input.UserName
                        select q;
            }

            if (!input.EntityTypeFullName.IsNullOrWhiteSpace())
            {
                query = from q in query
                    where q.EntityChange.EntityTypeFullName == input.EntityTypeFullName
                    select q;
            }

            if (!input.EntityId.IsNullOrWhiteSpace())
            {
                query = from q in query
                    where q.EntityChange.EntityId == input.EntityId
                    select q;
            }

            return query;
        }

        /// <summary>
        /// User is null for changes with no matching user, so UserId and UserName come out null;
        /// EntityChangeId and Id both carry the change's own Id.
        /// </summary>
        private List<EntityChangeListDto> ConvertToEntityChangeListDtos(List<EntityChangeAndUser> results)
        {
            return results.Select(r => new EntityChangeListDto
            {
                ChangeTime = r.EntityChange.ChangeTime,
                ChangeType = r.EntityChange.ChangeType,
                EntityChangeId = r.EntityChange.Id,
                EntityId = r.EntityChange.EntityId,
                EntityTypeFullName = r.EntityChange.EntityTypeFullName,
                Id = r.EntityChange.Id,
                UserId = r.User?.Id,
                UserName = r.User?.UserName,
                TenantId = r.EntityChange.TenantId
            }).ToList();
        }

        private AuditLogListDto ConvertAuditLogAndUserToAuditLogListDto(AuditLogAndUser input)
        {
            // Wraps the single joined user in a list for the shared converter. That user may be
            // null, and the converter's lookup skips null entries.
            return ConvertAuditLogToAuditLogListDto(input.AuditLog, new List<User> { input.User });
        }

        private AuditLogListDto ConvertAuditLogToAuditLogListDto(AuditLog input, List<User> users)
        {
            // The mapper copies the matching properties first, and the steps below then overwrite
            // or fill the display names.
            AuditLogListDto auditLogListDto = ObjectMapper.Map<AuditLogListDto>(input);

            // Shortens the stored service name to one segment; for example "A.Users.Proxy" becomes
            // "Users".
            auditLogListDto.ServiceName = _namespaceStripper.StripNameSpace(auditLogListDto.ServiceName);

            // Impersonator tenancy and user names are looked up separately for each log that
            // carries them, so each such row makes its own lookup.
            if (input.ImpersonatorTenantId != null)
            {
                auditLogListDto.ImpersonatorTenancyName = TenantManager.FindByIdAsync((int)input.ImpersonatorTenantId).Result.TenancyName;
            }

            if (input.ImpersonatorUserId != null)
            {
                auditLogListDto.ImpersonatorUserName = UserManager.GetUserByIdAsync((long)input.ImpersonatorUserId).Result.UserName;
            }

            if (input.UserId != null)
            {
                // A user is used only if its Id equals the log's UserId. Null entries from the
                // left join are skipped, and if nothing matches UserName keeps its mapped value.
                User user = users.FirstOrDefault(u => u != null && u.Id == input.UserId);
                if (user != null)
                {
                    auditLogListDto.UserName = user.UserName;
                }
            }

            return auditLogListDto;
        }
        #endregion
    }
}
