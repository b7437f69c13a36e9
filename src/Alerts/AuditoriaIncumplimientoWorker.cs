using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Threading.BackgroundWorkers;
using Abp.Threading.Timers;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Surveys;

namespace Peltafen.Compliance.Alerts
{
    /// <summary>
    /// Periodic worker whose DoWork does nothing each tick, so it adds no audit work.
    /// </summary>
    public class AuditoriaIncumplimientoWorker<TTenant, TUser> : PeriodicBackgroundWorkerBase
        where TTenant : AbpTenant<TUser> where TUser : AbpUserBase
    {
        public AuditoriaIncumplimientoWorker(AbpTimer timer) : base(timer)
        {
        }

        protected override void DoWork()
        {
        }
    }
}
