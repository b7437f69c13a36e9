// Stand-in for Abp.ZeroCore's ASP.NET Core Identity user store, over ABP repositories.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abp.Authorization.Roles;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq;
using Microsoft.AspNetCore.Identity;

namespace Abp.Authorization.Users
{
    /// <summary>
    /// Implements only some of the Identity store interfaces. Abp.ZeroCore's store also covers
    /// logins, claims, lockout, phone numbers and tokens, and Identity's UserManager reports any of
    /// these it lacks as unsupported and throws NotSupportedException when they are used.
    /// </summary>
    public class AbpUserStore<TRole, TUser> :
        IUserPasswordStore<TUser>,
        IUserEmailStore<TUser>,
        IUserRoleStore<TUser>,
        IUserSecurityStampStore<TUser>,
        IQueryableUserStore<TUser>,
        IUserTwoFactorStore<TUser>,
        ITransientDependency
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IRepository<TUser, long> _userRepository;
        private readonly IRepository<TRole> _roleRepository;
        private readonly IRepository<UserRole, long> _userRoleRepository;

        public AbpUserStore(
            IUnitOfWorkManager unitOfWorkManager,
            IRepository<TUser, long> userRepository,
            IRepository<TRole> roleRepository,
            IRepository<UserRole, long> userRoleRepository)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _userRepository = userRepository;
            _roleRepository = roleRepository;
            _userRoleRepository = userRoleRepository;
            AsyncQueryableExecuter = NullAsyncQueryableExecuter.Instance;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; }

        public virtual IQueryable<TUser> Users => _userRepository.GetAll();

        public void Dispose()
        {
        }

        private Task SaveChangesAsync()
        {
            return _unitOfWorkManager.Current?.SaveChangesAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// The methods here that take a user ignore their cancellation token and don't check for a
        /// null user. Abp.ZeroCore throws when cancellation is requested and throws
        /// ArgumentNullException for a null user, while here a null user fails with
        /// NullReferenceException.
        /// </summary>
        public virtual Task<string> GetUserIdAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.Id.ToString());
        }

        public virtual Task<string> GetUserNameAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.UserName);
        }

        public virtual Task SetUserNameAsync(TUser user, string userName, CancellationToken cancellationToken)
        {
            user.UserName = userName;
            return Task.CompletedTask;
        }

        public virtual Task<string> GetNormalizedUserNameAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.NormalizedUserName);
        }

        public virtual Task SetNormalizedUserNameAsync(TUser user, string normalizedName, CancellationToken cancellationToken)
        {
            user.NormalizedUserName = normalizedName;
            return Task.CompletedTask;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user, CancellationToken cancellationToken)
        {
            await _userRepository.InsertAsync(user);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> UpdateAsync(TUser user, CancellationToken cancellationToken)
        {
            await _userRepository.UpdateAsync(user);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> DeleteAsync(TUser user, CancellationToken cancellationToken)
        {
            await _userRepository.DeleteAsync(user);
            await SaveChangesAsync();
            return IdentityResult.Success;
        }

        public virtual Task<TUser> FindByIdAsync(string userId, CancellationToken cancellationToken)
        {
            return _userRepository.FirstOrDefaultAsync(long.Parse(userId));
        }

        public virtual Task<TUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
        {
            return _userRepository.FirstOrDefaultAsync(u => u.NormalizedUserName == normalizedUserName);
        }

        public virtual Task SetPasswordHashAsync(TUser user, string passwordHash, CancellationToken cancellationToken)
        {
            user.Password = passwordHash;
            return Task.CompletedTask;
        }

        public virtual Task<string> GetPasswordHashAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.Password);
        }

        public virtual Task<bool> HasPasswordAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.Password != null);
        }

        public virtual Task SetEmailAsync(TUser user, string email, CancellationToken cancellationToken)
        {
            user.EmailAddress = email;
            return Task.CompletedTask;
        }

        public virtual Task<string> GetEmailAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.EmailAddress);
        }

        public virtual Task<bool> GetEmailConfirmedAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.IsEmailConfirmed);
        }

        public virtual Task SetEmailConfirmedAsync(TUser user, bool confirmed, CancellationToken cancellationToken)
        {
            user.IsEmailConfirmed = confirmed;
            return Task.CompletedTask;
        }

        public virtual Task<TUser> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken)
        {
            return _userRepository.FirstOrDefaultAsync(u => u.NormalizedEmailAddress == normalizedEmail);
        }

        public virtual Task<string> GetNormalizedEmailAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.NormalizedEmailAddress);
        }

        public virtual Task SetNormalizedEmailAsync(TUser user, string normalizedEmail, CancellationToken cancellationToken)
        {
            user.NormalizedEmailAddress = normalizedEmail;
            return Task.CompletedTask;
        }

        public virtual Task SetSecurityStampAsync(TUser user, string stamp, CancellationToken cancellationToken)
        {
            user.SecurityStamp = stamp;
            return Task.CompletedTask;
        }

        public virtual Task<string> GetSecurityStampAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.SecurityStamp);
        }

        public virtual async Task AddToRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken)
        {
            var role = await FindRoleAsync(normalizedRoleName);
            // Abp.ZeroCore adds the link to the user's Roles collection, which is saved with the
            // unit of work, but this stub inserts a UserRole row and saves it at once.
            if (await _userRoleRepository.CountAsync(ur => ur.UserId == user.Id && ur.RoleId == role.Id) == 0)
            {
                await _userRoleRepository.InsertAsync(new UserRole(user.TenantId, user.Id, role.Id));
                await SaveChangesAsync();
            }
        }

        public virtual async Task RemoveFromRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken)
        {
            var role = await FindRoleAsync(normalizedRoleName);
            await _userRoleRepository.DeleteAsync(ur => ur.UserId == user.Id && ur.RoleId == role.Id);
            await SaveChangesAsync();
        }

        public virtual async Task<IList<string>> GetRolesAsync(TUser user, CancellationToken cancellationToken)
        {
            // Abp.ZeroCore also returns the roles a user gets through organization units, but this
            // stub returns only the roles assigned to the user directly.
            var query = from userRole in _userRoleRepository.GetAll()
                        join role in _roleRepository.GetAll() on userRole.RoleId equals role.Id
                        where userRole.UserId == user.Id
                        select role.Name;
            return await AsyncQueryableExecuter.ToListAsync(query);
        }

        public virtual async Task<bool> IsInRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken)
        {
            var query = from userRole in _userRoleRepository.GetAll()
                        join role in _roleRepository.GetAll() on userRole.RoleId equals role.Id
                        where userRole.UserId == user.Id && role.NormalizedName == normalizedRoleName
                        select userRole.Id;
            return await AsyncQueryableExecuter.AnyAsync(query);
        }

        public virtual async Task<IList<TUser>> GetUsersInRoleAsync(string normalizedRoleName, CancellationToken cancellationToken)
        {
            var query = from userRole in _userRoleRepository.GetAll()
                        join role in _roleRepository.GetAll() on userRole.RoleId equals role.Id
                        join user in _userRepository.GetAll() on userRole.UserId equals user.Id
                        where role.NormalizedName == normalizedRoleName
                        select user;
            return await AsyncQueryableExecuter.ToListAsync(query);
        }

        public virtual Task SetTwoFactorEnabledAsync(TUser user, bool enabled, CancellationToken cancellationToken)
        {
            user.IsTwoFactorEnabled = enabled;
            return Task.CompletedTask;
        }

        public virtual Task<bool> GetTwoFactorEnabledAsync(TUser user, CancellationToken cancellationToken)
        {
            return Task.FromResult(user.IsTwoFactorEnabled);
        }

        private async Task<TRole> FindRoleAsync(string normalizedRoleName)
        {
            return await _roleRepository.FirstOrDefaultAsync(r => r.NormalizedName == normalizedRoleName)
                ?? throw new AbpException("There is no role with name: " + normalizedRoleName);
        }
    }
}
