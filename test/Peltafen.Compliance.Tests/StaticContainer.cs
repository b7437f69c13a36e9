using System;
using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;
using Castle.MicroKernel.Registration;

namespace Peltafen.Compliance.Tests
{
    /// <summary>
    /// Code that resolves from the static container, which in the host is the application's, is handed the
    /// services of the current test's container.
    /// </summary>
    public static class StaticContainer
    {
        private static readonly HashSet<Type> Forwarded = new();
        private static IIocManager _current;

        public static void Forward<T>(IIocManager current) where T : class
        {
            Forward(current, typeof(T));
        }

        public static void Forward(IIocManager current, params Type[] services)
        {
            _current = current;
            foreach (var service in services.Where(Forwarded.Add))
            {
                IocManager.Instance.IocContainer.Register(Component.For(service).UsingFactoryMethod(() => _current.Resolve(service), managedExternally: true)
                    .Named("Forwarded." + service.FullName).LifestyleTransient());
            }
        }

        /// <summary>
        /// Every implementation of T in the current test's container, for code that resolves them all.
        /// </summary>
        public static void ForwardAll<T>(IIocManager current) where T : class
        {
            _current = current;
            foreach (var implementation in current.IocContainer.Kernel.GetHandlers(typeof(T)).Select(h => h.ComponentModel.Implementation).Where(Forwarded.Add))
            {
                IocManager.Instance.IocContainer.Register(Component.For<T>().UsingFactoryMethod(() => (T)_current.Resolve(implementation))
                    .Named("Forwarded." + implementation.FullName).LifestyleTransient());
            }
        }
    }
}
