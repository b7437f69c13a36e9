// Stand-in for Abp.EntityFrameworkCore's registration: every AbpDbContext in an assembly registered
// by convention becomes resolvable, with a generic repository for each entity of its DbSets.
using System;
using System.Linq;
using System.Reflection;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.EntityFrameworkCore.Repositories;
using Castle.MicroKernel.Registration;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore
{
    public class EfCoreConventionalRegistrar : IConventionalDependencyRegistrar
    {
        public void RegisterAssembly(IConventionalRegistrationContext context)
        {
            var dbContextTypes = context.Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(AbpDbContext).IsAssignableFrom(t));

            foreach (var dbContextType in dbContextTypes)
            {
                context.IocManager.IocContainer.Register(
                    Component.For(dbContextType).Named(dbContextType.FullName).LifestyleTransient());
                RegisterRepositories(context.IocManager, dbContextType);
            }
        }

        private static void RegisterRepositories(IIocManager iocManager, Type dbContextType)
        {
            var entityTypes = dbContextType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GenericTypeArguments[0])
                .Distinct();

            foreach (var entityType in entityTypes)
            {
                var entityInterface = entityType.GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>));
                if (entityInterface == null)
                {
                    continue;
                }

                var primaryKeyType = entityInterface.GenericTypeArguments[0];
                // This stub always uses EfCoreRepositoryBase. ABP takes the repository
                // implementation from the context's AutoRepositoryTypes attribute when one is
                // present, so a context that names its own repository classes gets them in ABP but
                // not here.
                Register(iocManager, typeof(IRepository<,>).MakeGenericType(entityType, primaryKeyType),
                    typeof(EfCoreRepositoryBase<,,>).MakeGenericType(dbContextType, entityType, primaryKeyType));

                if (primaryKeyType == typeof(int))
                {
                    Register(iocManager, typeof(IRepository<>).MakeGenericType(entityType),
                        typeof(EfCoreRepositoryBase<,>).MakeGenericType(dbContextType, entityType));
                }
            }
        }

        private static void Register(IIocManager iocManager, Type serviceType, Type implementationType)
        {
            if (!iocManager.IsRegistered(serviceType))
            {
                iocManager.IocContainer.Register(
                    Component.For(serviceType).ImplementedBy(implementationType).Named(Guid.NewGuid().ToString()).LifestyleTransient());
            }
        }
    }
}
