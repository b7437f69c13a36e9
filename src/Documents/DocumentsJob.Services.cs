/*
 * Sets up the job's timer, database context provider and notifier, and makes the timer fire once a
 * day. The database context is not kept: each use of dbContext asks the provider for the current
 * one.
 */
using System;
using Abp.EntityFrameworkCore;
using Abp.Threading.Timers;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Notifications;

namespace Peltafen.Compliance.Documents
{
    public partial class DocumentsJob
    {
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;
        private readonly IAppNotifier _appNotifier;

        public DocumentsJob(AbpAsyncTimer timer, IDbContextProvider<ComplianceDbContext> dbContextProvider, IAppNotifier appNotifier)
            : base(timer)
        {
            _dbContextProvider = dbContextProvider;
            _appNotifier = appNotifier;
            // One day is 86,400,000 ms, which fits in an int.
            Timer.Period = (int)TimeSpan.FromDays(1).TotalMilliseconds;
        }

        private ComplianceDbContext dbContext => _dbContextProvider.GetDbContext();
    }
}
