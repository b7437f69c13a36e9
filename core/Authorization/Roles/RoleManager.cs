/*
 * Extends ABP's role manager with a way to bring a role up to every permission of its side. The
 * permission manager and the role-permission repository arrive by property injection and must both
 * be set before GrantAllPermissionsAsync runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Authorization.Roles;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Roles
{
    public class RoleManager : AbpRoleManager<Role, User>
    {
        public RoleManager(
            IRoleStore<Role> store,
            IEnumerable<IRoleValidator<Role>> roleValidators,
            ILookupNormalizer keyNormalizer,
            IdentityErrorDescriber errors,
            ILogger<RoleManager<Role>> logger)
            : base(store, roleValidators, keyNormalizer, errors, logger)
        {
        }

        public IPermissionManager PermissionManager { get; set; }

        public IRepository<RolePermissionSetting, long> RolePermissionRepository { get; set; }

        /// <summary>
        /// Grants the role every permission of its side (tenant or host) that it does not hold yet.
        /// </summary>
        public virtual async Task GrantAllPermissionsAsync(Role role)
        {
            // A role with a tenant id draws from tenant-side permissions, one without from
            // host-side ones.
            var side = role.TenantId.HasValue ? MultiTenancySides.Tenant : MultiTenancySides.Host;
            // Names of every setting row already stored for the role; an existing row for a name,
            // whatever it records, makes that name skipped, so a second run adds nothing.
            var granted = (await RolePermissionRepository.GetAllListAsync(p => p.RoleId == role.Id)).Select(p => p.Name).ToList();
            // Example: a tenant role holding 2 of 5 tenant-side permissions gets 3 new rows, each
            // stamped with the role's tenant id; granted is a list, so each check scans it.
            foreach (var permission in PermissionManager.GetAllPermissions(side).Where(p => !granted.Contains(p.Name)))
            {
                await RolePermissionRepository.InsertAsync(new RolePermissionSetting { TenantId = role.TenantId, RoleId = role.Id, Name = permission.Name });
            }
        }
    }
}
