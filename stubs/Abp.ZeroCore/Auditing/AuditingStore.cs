// Stand-in for Abp.ZeroCore's auditing store: each audited call becomes an AuditLog row, written in
// a unit of work of its own under the call's tenant.
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Abp.Auditing
{
    public class AuditingStore : IAuditingStore, ITransientDependency
    {
        private readonly IRepository<AuditLog, long> _auditLogRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public AuditingStore(IRepository<AuditLog, long> auditLogRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _auditLogRepository = auditLogRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual Task SaveAsync(AuditInfo auditInfo)
        {
            return OwnUnitOfWorkInserter.InsertAsync(_unitOfWorkManager, _auditLogRepository, auditInfo.TenantId, ToAuditLog(auditInfo));
        }

        public virtual void Save(AuditInfo auditInfo)
        {
            OwnUnitOfWorkInserter.Insert(_unitOfWorkManager, _auditLogRepository, auditInfo.TenantId, ToAuditLog(auditInfo));
        }

        private static AuditLog ToAuditLog(AuditInfo auditInfo)
        {
            // Strings are copied at full length. Abp.ZeroCore's AuditLog.CreateFromAuditInfo
            // truncates each one to its column's maximum length and also keeps the call's
            // parameters.
            return new AuditLog
            {
                TenantId = auditInfo.TenantId,
                UserId = auditInfo.UserId,
                ServiceName = auditInfo.ServiceName,
                MethodName = auditInfo.MethodName,
                ExecutionTime = auditInfo.ExecutionTime,
                ExecutionDuration = auditInfo.ExecutionDuration,
                ClientIpAddress = auditInfo.ClientIpAddress,
                ClientName = auditInfo.ClientName,
                BrowserInfo = auditInfo.BrowserInfo,
                Exception = auditInfo.Exception?.ToString(),
                ImpersonatorUserId = auditInfo.ImpersonatorUserId,
                ImpersonatorTenantId = auditInfo.ImpersonatorTenantId
            };
        }
    }
}
