/*
 * Builds the maintenance worker on a timer that fires once a day, keeping the IoC manager for
 * later lookups. UseHostAdmin reads the admin's id in a short unit of work with the tenant set to
 * null. It then returns a session scope that the caller must dispose to restore the previous
 * session.
 */
using System;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Runtime.Session;
using Abp.Threading.Timers;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Maintenance
{
    public partial class ComplianceMaintenanceWorker<TTenant, TUser>
    {
        public ComplianceMaintenanceWorker(AbpTimer timer, IIocManager iocManager)
            : base(timer)
        {
            LocalIocManager = iocManager;
            Timer.Period = (int)TimeSpan.FromDays(1).TotalMilliseconds;
        }

        protected IIocManager LocalIocManager { get; }

        public IAbpSession AbpSession { get; set; }

        /// <summary>
        /// The maintenance services are the host's: the worker calls them as the host's admin.
        /// </summary>
        private IDisposable UseHostAdmin()
        {
            using var users = LocalIocManager.ResolveAsDisposable<IRepository<TUser, long>>();
            using var uow = UnitOfWorkManager.Begin();
            using (UnitOfWorkManager.Current.SetTenantId(null))
            {
                // First throws when no host user has the admin user name, so the host admin must
                // exist before the worker runs.
                var adminId = users.Object.GetAll().Where(u => u.UserName == User.AdminUserName).Select(u => u.Id).First();
                uow.Complete();
                return AbpSession.Use(null, adminId);
            }
        }
    }
}
