using Abp.Dependency;
using Castle.MicroKernel.Registration;

namespace Peltafen.Compliance.MultiTenancy
{
    /// <summary>
    /// Registers each host data synchronization service under its interface, which the convention does only for a
    /// class named after the interface.
    /// </summary>
    public class HostDataSyncronizationRegistrar : IConventionalDependencyRegistrar
    {
        public void RegisterAssembly(IConventionalRegistrationContext context)
        {
            context.IocManager.IocContainer.Register(
                Classes.FromAssembly(context.Assembly)
                    .BasedOn<IHostDataSyncronizationService>()
                    .If(type => !type.IsAbstract)
                    .WithServiceBase()
                    .Configure(component => component.Named(component.Implementation.FullName + "#" + nameof(IHostDataSyncronizationService)))
                    .LifestyleTransient());
        }
    }
}
