using System.Linq;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.Threading;

namespace Peltafen.Compliance.Data.Repos
{
    /// <summary>
    /// Finds the repository services that hold a repository among the registered ones.
    /// </summary>
    public class RepositoryFactory : ITransientDependency
    {
        private readonly IIocResolver _iocResolver;
        private readonly IAbpSession _abpSession;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public RepositoryFactory(IIocResolver iocResolver, IAbpSession abpSession, IUnitOfWorkManager unitOfWorkManager)
        {
            _iocResolver = iocResolver;
            _abpSession = abpSession;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// The repository services that hold the repository for the tenant of the current unit of work (else of the session).
        /// </summary>
        public IRepositoryServices GetRepositoryServices(string repositoryName)
        {
            return _iocResolver.ResolveAll<IRepositoryServices>()
                .FirstOrDefault(s => AsyncHelper.RunSync(() => s.DoesServiceRepositoryAsync(_unitOfWorkManager.Current != null ? _unitOfWorkManager.Current.GetTenantId() : _abpSession.TenantId, repositoryName)));
        }
    }
}
