/*
 * Takes the unit of work manager through the constructor. The tenant and user managers arrive
 * later through public properties, so they are only set after construction.
 */
using Abp.Dependency;
using Abp.Domain.Uow;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Gdpr
{
    public partial class ProfileUserCollectedDataProvider : ComplianceServiceBase, ITransientDependency
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public ProfileUserCollectedDataProvider(IUnitOfWorkManager unitOfWorkManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
        }

        public TenantManager TenantManager { get; set; }

        public UserManager UserManager { get; set; }
    }
}
