using System;
using Abp.Dependency;
using Castle.MicroKernel.Registration;

namespace Peltafen.Compliance.Tests.Agent
{
    /// <summary>
    /// The agent's task manager and job base resolve from the static container, which in the host is
    /// the application's; here it hands out the services of the running test's container.
    /// </summary>
    public static class StaticContainer
    {
        private static IIocManager _current;

        public static void Forward(IIocManager iocManager, params Type[] services)
        {
            _current = iocManager;
            foreach (var service in services)
            {
                if (!IocManager.Instance.IsRegistered(service))
                {
                    IocManager.Instance.IocContainer.Register(Component.For(service).UsingFactoryMethod(() => _current.Resolve(service)).LifestyleTransient());
                }
            }
        }
    }
}
