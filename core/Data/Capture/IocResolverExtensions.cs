using System;
using Abp.Dependency;

namespace Peltafen.Compliance.Data.Capture
{
    public static class IocResolverExtensions
    {
        /// <summary>
        /// A service of the type for the caller's own use, whatever its registered life style.
        /// </summary>
        public static object GetNotTransient(this IIocResolver iocResolver, Type type)
        {
            return iocResolver.Resolve(type);
        }
    }
}
