/*
 * Launches the non-compliance audit for every active tenant on a timer. The tenant ids are read
 * first in their own unit of work. Each tenant is then handled in a separate unit of work with its
 * tenant filter set, and the launcher queues that tenant's jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Threading.BackgroundWorkers;
using Abp.Threading.Timers;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Alerts
{
    /// <summary>
    /// Periodic worker that launches, once a day, the non-compliance audit of every active tenant.
    /// </summary>
    public class AuditoriaIncumplimientoWorker<TTenant, TUser> : PeriodicBackgroundWorkerBase
        where TTenant : AbpTenant<TUser> where TUser : AbpUserBase
    {
        public AuditoriaIncumplimientoWorker(AbpTimer timer) : base(timer)
        {
            // One day is 86,400,000 milliseconds, which fits in the int period.
            Timer.Period = (int)TimeSpan.FromDays(1).TotalMilliseconds;
        }

        public IIocResolver IocResolver { get; set; }

        protected override void DoWork()
        {
            using var tenants = IocResolver.ResolveAsDisposable<IRepository<TTenant, int>>();
            using var launcher = IocResolver.ResolveAsDisposable<AuditoriaIncumplimientoJobLauncher>();
            List<int> tenantIds;
            using (var uow = UnitOfWorkManager.Begin())
            {
                // Only active tenants are included, and ToList runs the query before this unit of
                // work completes.
                tenantIds = tenants.Object.GetAll().Where(t => t.IsActive).Select(t => t.Id).ToList();
                uow.Complete();
            }

            foreach (var tenantId in tenantIds)
            {
                using var uow = UnitOfWorkManager.Begin();
                using (UnitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    // Called without a user or rule, so every matching rule of the tenant is
                    // launched as user id 1.
                    launcher.Object.LaunchBackgroundJob(tenantId);
                }

                uow.Complete();
            }
        }
    }
}
