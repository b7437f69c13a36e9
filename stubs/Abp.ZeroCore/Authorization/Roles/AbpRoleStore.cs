// Stand-in for Abp.ZeroCore's ASP.NET Core Identity role store, over an ABP repository.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Microsoft.AspNetCore.Identity;

namespace Abp.Authorization.Roles
{
    public class AbpRoleStore<TRole, TUser> : IQueryableRoleStore<TRole>, ITransientDependency
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IRepository<TRole> _roleRepository;

        public AbpRoleStore(IUnitOfWorkManager unitOfWorkManager, IRepository<TRole> roleRepository)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _roleRepository = roleRepository;
        }

        public virtual IQueryable<TRole> Roles => _roleRepository.GetAll();

        public void Dispose()
        {
        }

        private Task SaveChangesAsync()
        {
            return _unitOfWorkManager.Current?.SaveChangesAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// The cancellation token is ignored here and changes are always saved. Abp.ZeroCore's
        /// store throws if cancellation was requested and saves only while its AutoSaveChanges is
        /// true.
        /// </summary>
        public virtual async Task<IdentityResult> CreateAsync(TRole role, CancellationToken cancellationToken)
        {
            await _roleRepository.InsertAsync(role);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> UpdateAsync(TRole role, CancellationToken cancellationToken)
        {
            await _roleRepository.UpdateAsync(role);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> DeleteAsync(TRole role, CancellationToken cancellationToken)
        {
            await _roleRepository.DeleteAsync(role);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual Task<string> GetRoleIdAsync(TRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(role.Id.ToString());
        }

        public virtual Task<string> GetRoleNameAsync(TRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(role.Name);
        }

        public virtual Task SetRoleNameAsync(TRole role, string roleName, CancellationToken cancellationToken)
        {
            role.Name = roleName;
            return Task.CompletedTask;
        }

        public virtual Task<string> GetNormalizedRoleNameAsync(TRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(role.NormalizedName);
        }

        public virtual Task SetNormalizedRoleNameAsync(TRole role, string normalizedName, CancellationToken cancellationToken)
        {
            role.NormalizedName = normalizedName;
            return Task.CompletedTask;
        }

        public virtual Task<TRole> FindByIdAsync(string roleId, CancellationToken cancellationToken)
        {
            return _roleRepository.FirstOrDefaultAsync(int.Parse(roleId));
        }

        public virtual Task<TRole> FindByNameAsync(string normalizedRoleName, CancellationToken cancellationToken)
        {
            return _roleRepository.FirstOrDefaultAsync(r => r.NormalizedName == normalizedRoleName);
        }
    }
}
