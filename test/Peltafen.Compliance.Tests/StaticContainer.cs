using System.Collections.Generic;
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
        private static readonly HashSet<System.Type> Forwarded = new();
        private static IIocManager _current;

        public static void Forward<T>(IIocManager current) where T : class
        {
            _current = current;
            if (Forwarded.Add(typeof(T)))
            {
                IocManager.Instance.IocContainer.Register(Component.For<T>().UsingFactoryMethod(() => _current.Resolve<T>())
                    .Named("Forwarded." + typeof(T).FullName).LifestyleTransient());
            }
        }
    }
}
