// Stand-in for Abp.EntityFrameworkCore's module: the EF unit of work, the DbContext provider and
// the repositories of every AbpDbContext registered by convention, the async queryable executer,
// the entity history helper.
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Linq;
using Abp.EntityFrameworkCore.Uow;
using Abp.EntityHistory;
using Abp.Linq;
using Abp.Modules;
using Castle.MicroKernel.Registration;

namespace Abp.EntityFrameworkCore
{
    [DependsOn(typeof(AbpKernelModule))]
    public class AbpEntityFrameworkCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            IocManager.AddConventionalRegistrar(new EfCoreConventionalRegistrar());
            IocManager.Register<AbpEfCoreConfiguration>();
            IocManager.IocContainer.Register(
                Component.For<IUnitOfWork, EfCoreUnitOfWork>().ImplementedBy<EfCoreUnitOfWork>().LifestyleTransient().IsDefault(),
                Component.For(typeof(IDbContextProvider<>)).ImplementedBy(typeof(UnitOfWorkDbContextProvider<>)).LifestyleTransient(),
                Component.For<IDbContextResolver, DbContextResolver>().ImplementedBy<DbContextResolver>().LifestyleTransient(),
                Component.For<IAsyncQueryableExecuter>().ImplementedBy<EfCoreAsyncQueryableExecuter>().LifestyleSingleton(),
                Component.For<EntityHistoryHelper>().LifestyleTransient()
            );
        }
    }
}
