/*
 * Builds the audit log deleter worker: it keeps the tenant manager and database context provider,
 * takes the session by property injection, and sets the timer to fire once a day.
 */
using System;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Runtime.Session;
using Abp.Threading.Timers;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Auditing
{
    [UnitOfWork]
    public partial class ExpiredAuditLogDeleterWorker
    {
        private readonly TenantManager _tenantManager;
        private readonly IDbContextProvider<ComplianceDbContext> dbContextProvider;

        public ExpiredAuditLogDeleterWorker(AbpTimer timer, TenantManager tenantManager, IDbContextProvider<ComplianceDbContext> dbContextProvider)
            : base(timer)
        {
            _tenantManager = tenantManager;
            this.dbContextProvider = dbContextProvider;
            // The timer period is in milliseconds, so one day is 24 × 60 × 60 × 1000 = 86,400,000,
            // which fits in an int.
            Timer.Period = (int)TimeSpan.FromDays(1).TotalMilliseconds;
        }

        public IAbpSession AbpSession { get; set; }
    }
}
