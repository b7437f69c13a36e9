// Stand-in for Abp.ZeroCore's login result and its result types.
using System.Security.Claims;
using Abp.Authorization.Users;
using Abp.MultiTenancy;

namespace Abp.Authorization
{
    /// <summary>
    /// Abp.ZeroCore has more result types than these, such as UserEmailIsNotConfirmed, so a login
    /// here never fails for an unconfirmed e-mail.
    /// </summary>
    public enum AbpLoginResultType : byte
    {
        Success = 1,
        InvalidUserNameOrEmailAddress,
        InvalidPassword,
        UserIsNotActive,
        InvalidTenancyName,
        TenantIsNotActive,
        LockedOut
    }

    public class AbpLoginResult<TTenant, TUser>
        where TTenant : AbpTenant<TUser>
        where TUser : AbpUserBase
    {
        public AbpLoginResult(AbpLoginResultType result, TTenant tenant = null, TUser user = null)
        {
            Result = result;
            Tenant = tenant;
            User = user;
        }

        public AbpLoginResult(TTenant tenant, TUser user, ClaimsIdentity identity) : this(AbpLoginResultType.Success, tenant, user)
        {
            Identity = identity;
        }

        public AbpLoginResultType Result { get; }

        public TTenant Tenant { get; }

        public TUser User { get; }

        public ClaimsIdentity Identity { get; }
    }
}
