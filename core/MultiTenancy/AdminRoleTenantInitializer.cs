using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.MultiTenancy
{
    /// <summary>
    /// Makes the admin user of a tenant made from a template the holder of the admin role copied from
    /// the template, with every tenant permission, as the admin role of any new tenant has.
    /// </summary>
    public class AdminRoleTenantInitializer : ITenantInitializer
    {
        private readonly IRepository<Role> _roleRepository;
        private readonly IRepository<User, long> _userRepository;
        private readonly IRepository<UserRole, long> _userRoleRepository;
        private readonly RoleManager _roleManager;

        public AdminRoleTenantInitializer(
            IRepository<Role> roleRepository,
            IRepository<User, long> userRepository,
            IRepository<UserRole, long> userRoleRepository,
            RoleManager roleManager)
        {
            _roleRepository = roleRepository;
            _userRepository = userRepository;
            _userRoleRepository = userRoleRepository;
            _roleManager = roleManager;
        }

        public int Order => 10;

        public async Task InitializeTenantAsync(int fromTenantId, int toTenantId)
        {
            var adminRole = await _roleRepository.FirstOrDefaultAsync(r => r.TenantId == toTenantId && r.Name == StaticRoleNames.Tenants.Admin);
            var adminUser = await _userRepository.FirstOrDefaultAsync(u => u.TenantId == toTenantId && u.UserName == AppConsts.DefaultAdminUserName);
            if (adminRole == null || adminUser == null)
            {
                return;
            }

            await _roleManager.GrantAllPermissionsAsync(adminRole);
            await _userRoleRepository.InsertAsync(new UserRole(toTenantId, adminUser.Id, adminRole.Id));
        }
    }
}
