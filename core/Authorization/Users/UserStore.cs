using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Authorization.Roles;

namespace Peltafen.Compliance.Authorization.Users
{
    public class UserStore : AbpUserStore<Role, User>
    {
        public UserStore(
            IUnitOfWorkManager unitOfWorkManager,
            IRepository<User, long> userRepository,
            IRepository<Role> roleRepository,
            IRepository<UserRole, long> userRoleRepository)
            : base(unitOfWorkManager, userRepository, roleRepository, userRoleRepository)
        {
        }
    }
}
