// Stand-in for Abp.ZeroCore's permission checker: a permission is granted by a user grant, or
// else by a grant to one of the user's roles, on the side (host or tenant) the permission allows.
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Abp.Threading;

namespace Abp.Authorization
{
    public class PermissionChecker : IPermissionChecker, ITransientDependency
    {
        private readonly IPermissionManager _permissionManager;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IRepository<UserRole, long> _userRoleRepository;
        private readonly IRepository<RolePermissionSetting, long> _rolePermissionRepository;
        private readonly IRepository<UserPermissionSetting, long> _userPermissionRepository;

        public PermissionChecker(
            IPermissionManager permissionManager,
            IUnitOfWorkManager unitOfWorkManager,
            IRepository<UserRole, long> userRoleRepository,
            IRepository<RolePermissionSetting, long> rolePermissionRepository,
            IRepository<UserPermissionSetting, long> userPermissionRepository)
        {
            _permissionManager = permissionManager;
            _unitOfWorkManager = unitOfWorkManager;
            _userRoleRepository = userRoleRepository;
            _rolePermissionRepository = rolePermissionRepository;
            _userPermissionRepository = userPermissionRepository;
            AbpSession = NullAbpSession.Instance;
        }

        public IAbpSession AbpSession { get; set; }

        public virtual Task<bool> IsGrantedAsync(string permissionName)
        {
            return AbpSession.UserId.HasValue
                ? IsGrantedAsync(AbpSession.ToUserIdentifier(), permissionName)
                : Task.FromResult(false);
        }

        public virtual bool IsGranted(string permissionName)
        {
            return AsyncHelper.RunSync(() => IsGrantedAsync(permissionName));
        }

        public virtual bool IsGranted(UserIdentifier user, string permissionName)
        {
            return AsyncHelper.RunSync(() => IsGrantedAsync(user, permissionName));
        }

        public virtual async Task<bool> IsGrantedAsync(UserIdentifier user, string permissionName)
        {
            var permission = _permissionManager.GetPermissionOrNull(permissionName);
            var side = user.TenantId.HasValue ? MultiTenancySides.Tenant : MultiTenancySides.Host;
            // No feature dependency of the permission is checked. Abp.ZeroCore also denies a
            // tenant user a permission whose required features the tenant lacks. Grants are read
            // from the tables on each call rather than from permission caches.
            if (permission == null || !permission.MultiTenancySides.HasFlag(side))
            {
                return false;
            }

            return await _unitOfWorkManager.WithUnitOfWorkAsync(async () =>
            {
                using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
                {
                    var userSetting = await _userPermissionRepository.FirstOrDefaultAsync(p => p.UserId == user.UserId && p.Name == permissionName);
                    return userSetting?.IsGranted ?? await IsGrantedByRoleAsync(user.UserId, permissionName);
                }
            });
        }

        private async Task<bool> IsGrantedByRoleAsync(long userId, string permissionName)
        {
            var roleIds = (await _userRoleRepository.GetAllListAsync(ur => ur.UserId == userId)).Select(ur => ur.RoleId).ToList();
            return await _rolePermissionRepository.CountAsync(p => roleIds.Contains(p.RoleId) && p.Name == permissionName && p.IsGranted) > 0;
        }
    }
}
