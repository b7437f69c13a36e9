/*
 * Shared harness for the people service tests. The constructor gets the container ready and
 * resolves one service instance, and every test reuses it. Call wraps each service call in its own
 * unit of work. Add writes seed rows straight through a DbContext, outside any unit of work. Form
 * builds dynamic form data from name/value pairs.
 */
using System;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Domain.Entities;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People;

namespace Peltafen.Compliance.Tests.People
{
    /// <summary>
    /// The people service as the host serves it: each call in a unit of work of its own, the tenant-aware repository
    /// calls reaching the test's container.
    /// </summary>
    public abstract class PeopleAppServiceTestBase : ComplianceTestBase
    {
        protected readonly PeopleAppService Service;
        protected readonly int TenantId;

        protected PeopleAppServiceTestBase()
        {
            // The registration and the forwarding both come before Resolve, so anything resolved
            // together with the service can already find them.
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new Data.DataCaptureTests.HostEnvironment()));
            StaticContainer.Forward(LocalIocManager, typeof(IUnitOfWorkManager), typeof(IAbpSession), typeof(IBackgroundJobManager));
            Service = Resolve<PeopleAppService>();
            // Nullable .Value throws when the session has no tenant, so every derived test needs a
            // session that carries a tenant.
            TenantId = AbpSession.TenantId.Value;
        }

        /// <summary>
        /// CompleteAsync is reached only when the call returns normally. A throwing call leaves the
        /// unit disposed without completing, and the exception goes on to assertions such as
        /// Assert.ThrowsAsync.
        /// </summary>
        protected async Task<T> Call<T>(Func<PeopleAppService, Task<T>> call)
        {
            using var uow = Resolve<IUnitOfWorkManager>().Begin();
            var result = await call(Service);
            await uow.CompleteAsync();
            return result;
        }

        /// <summary>
        /// Returns a dummy 0, so calls without a result go through the same unit-of-work path as
        /// typed calls.
        /// </summary>
        protected Task Call(Func<PeopleAppService, Task> call)
        {
            return Call(async s =>
            {
                await call(s);
                return 0;
            });
        }

        /// <summary>
        /// Id is read after SaveChanges, so a key generated by the store is the one returned.
        /// </summary>
        protected long Add<T>(T entity) where T : IEntity<long>
        {
            return UsingDbContext(c =>
            {
                c.Add(entity);
                c.SaveChanges();
                return entity.Id;
            });
        }

        /// <summary>
        /// Pairs are applied in the order given. With no pairs the result is a DynFormData that has
        /// no values set.
        /// </summary>
        protected static DynFormData Form(params (string Name, string Value)[] values)
        {
            var data = new DynFormData();
            foreach (var (name, value) in values)
            {
                data.SetStringValue(name, value);
            }

            return data;
        }
    }
}
