/*
 * Binds ABP's login manager to this application's Tenant, Role and User types; all login logic
 * comes from the base class, fed the user manager, tenant repository and unit-of-work manager
 * passed in.
 */
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Authorization
{
    public class LogInManager : AbpLogInManager<Tenant, Role, User>
    {
        public LogInManager(UserManager userManager, IRepository<Tenant> tenantRepository, IUnitOfWorkManager unitOfWorkManager)
            : base(userManager, tenantRepository, unitOfWorkManager)
        {
        }
    }
}
