// Stand-in for Abp.ZeroCore's role manager: ASP.NET Core Identity's RoleManager as an ABP domain service.
using System.Collections.Generic;
using Abp.Authorization.Users;
using Abp.Domain.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace Abp.Authorization.Roles
{
    public class AbpRoleManager<TRole, TUser> : RoleManager<TRole>, IDomainService
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        public AbpRoleManager(
            IRoleStore<TRole> store,
            IEnumerable<IRoleValidator<TRole>> roleValidators,
            ILookupNormalizer keyNormalizer,
            IdentityErrorDescriber errors,
            ILogger<RoleManager<TRole>> logger)
            : base(store, roleValidators, keyNormalizer, errors, logger)
        {
        }
    }
}
