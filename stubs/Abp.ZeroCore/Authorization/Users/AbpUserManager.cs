// Stand-in for Abp.ZeroCore's user manager: ASP.NET Core Identity's UserManager with the lookups the project calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Authorization.Roles;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Abp.Authorization.Users
{
    public class AbpUserManager<TRole, TUser> : UserManager<TUser>, IDomainService
        where TRole : AbpRole<TUser>
        where TUser : AbpUser<TUser>
    {
        public AbpUserManager(
            IUserStore<TUser> store,
            IOptions<IdentityOptions> optionsAccessor,
            IPasswordHasher<TUser> passwordHasher,
            IEnumerable<IUserValidator<TUser>> userValidators,
            IEnumerable<IPasswordValidator<TUser>> passwordValidators,
            ILookupNormalizer keyNormalizer,
            IdentityErrorDescriber errors,
            IServiceProvider services,
            ILogger<UserManager<TUser>> logger)
            : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
        }

        public virtual async Task<TUser> FindByNameOrEmailAsync(string userNameOrEmailAddress)
        {
            return await FindByNameAsync(userNameOrEmailAddress) ?? await FindByEmailAsync(userNameOrEmailAddress);
        }

        public IRepository<UserOrganizationUnit, long> UserOrganizationUnitRepository { get; set; }

        public virtual async Task AddToOrganizationUnitAsync(long userId, long ouId)
        {
            var user = await FindByIdAsync(userId.ToString()) ?? throw new EntityNotFoundException(typeof(TUser), userId);
            if (await UserOrganizationUnitRepository.CountAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == ouId) > 0)
            {
                return;
            }

            await UserOrganizationUnitRepository.InsertAsync(new UserOrganizationUnit(user.TenantId, userId, ouId));
        }

        public virtual Task RemoveFromOrganizationUnitAsync(long userId, long ouId)
        {
            return UserOrganizationUnitRepository.DeleteAsync(uou => uou.UserId == userId && uou.OrganizationUnitId == ouId);
        }
    }
}
