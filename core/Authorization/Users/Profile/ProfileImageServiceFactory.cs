/*
 * Resolves an IProfileImageService from the container wrapped for disposal; the caller must
 * dispose the wrapper to release the service. The returned task is already complete.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;

namespace Peltafen.Compliance.Authorization.Users.Profile
{
    public class ProfileImageServiceFactory : ITransientDependency
    {
        private readonly IIocResolver _iocResolver;

        public ProfileImageServiceFactory(IIocResolver iocResolver)
        {
            _iocResolver = iocResolver;
        }

        public Task<IDisposableDependencyObjectWrapper<IProfileImageService>> Get(UserIdentifier userIdentifier)
        {
            return Task.FromResult(_iocResolver.ResolveAsDisposable<IProfileImageService>());
        }
    }
}
