/*
 * Binds ABP's role store to the Role and User types; roles are read and written through the given
 * repository inside the unit-of-work manager's scope.
 */
using Abp.Authorization.Roles;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Roles
{
    public class RoleStore : AbpRoleStore<Role, User>
    {
        public RoleStore(IUnitOfWorkManager unitOfWorkManager, IRepository<Role> roleRepository)
            : base(unitOfWorkManager, roleRepository)
        {
        }
    }
}
