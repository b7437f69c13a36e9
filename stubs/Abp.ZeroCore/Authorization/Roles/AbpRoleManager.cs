// Stand-in for Abp.ZeroCore's role manager: ASP.NET Core Identity's RoleManager as an ABP domain
// service, with role names unique within a tenant.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Linq;
using Abp.Organizations;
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

        public IRepository<OrganizationUnitRole, long> OrganizationUnitRoleRepository { get; set; }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; }

        /// <summary>
        /// Role names are unique within a tenant (or the host), not across all of them.
        /// </summary>
        protected override async Task<IdentityResult> ValidateRoleAsync(TRole role)
        {
            if (string.IsNullOrWhiteSpace(role.Name))
            {
                return IdentityResult.Failed(ErrorDescriber.InvalidRoleName(role.Name));
            }

            var normalizedName = NormalizeKey(role.Name);
            // Only Name is checked. Abp.ZeroCore's role manager also refuses a display name that
            // another role of the same tenant already has.
            return await AsyncQueryableExecuter.AnyAsync(Roles.Where(r => r.TenantId == role.TenantId && r.NormalizedName == normalizedName && r.Id != role.Id))
                ? IdentityResult.Failed(ErrorDescriber.DuplicateRoleName(role.Name))
                : IdentityResult.Success;
        }

        public virtual async Task AddToOrganizationUnitAsync(int roleId, long ouId)
        {
            var role = await FindByIdAsync(roleId.ToString()) ?? throw new EntityNotFoundException(typeof(TRole), roleId);
            if (await OrganizationUnitRoleRepository.CountAsync(our => our.RoleId == roleId && our.OrganizationUnitId == ouId) > 0)
            {
                return;
            }

            await OrganizationUnitRoleRepository.InsertAsync(new OrganizationUnitRole(role.TenantId, roleId, ouId));
        }

        public virtual Task RemoveFromOrganizationUnitAsync(int roleId, long ouId)
        {
            return OrganizationUnitRoleRepository.DeleteAsync(our => our.RoleId == roleId && our.OrganizationUnitId == ouId);
        }
    }
}
