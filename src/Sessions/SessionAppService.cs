/*
 * Serves session data to the client. GetCurrentLoginInformations builds the app version, the UI
 * theme settings, and the current tenant and user, plus any impersonating tenant and user, each
 * mapped to a DTO. UpdateUserSignInToken issues a fresh sign-in token and returns it with the
 * encoded user and tenant identifiers. It relies on GetImpersonatorUserAsync, which switches the
 * unit of work's tenant before looking up the impersonator.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Runtime.Security;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.UiCustomization;
using Peltafen.Compliance.Sessions.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Abp;
using Peltafen.Compliance.Authorization.Delegation;

namespace Peltafen.Compliance.Sessions
{
    public class SessionAppService : ComplianceAppServiceBase, ISessionAppService
    {
        private readonly IUiThemeCustomizerFactory _uiThemeCustomizerFactory;

        public SessionAppService(
            IUiThemeCustomizerFactory uiThemeCustomizerFactory,
            ISubscriptionPaymentRepository subscriptionPaymentRepository,
            IUserDelegationConfiguration userDelegationConfiguration)
        {
            _uiThemeCustomizerFactory = uiThemeCustomizerFactory;
        }

        /// <summary>
        /// Auditing is turned off for this call, so reading session info writes no audit entries.
        /// </summary>
        [DisableAuditing]
        public async Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations()
        {
            var output = new GetCurrentLoginInformationsOutput
            {
                Application = new ApplicationInfoDto
                {
                    Version = AppVersionHelper.Version,
                    ReleaseDate = AppVersionHelper.ReleaseDate,
                    Features = new Dictionary<string, bool>()
                }
            };

            // Theme settings come from the customizer the factory picks for the current context,
            // and a null theme name falls back to AppConsts.DefaultTheme.
            var uiCustomizer = await _uiThemeCustomizerFactory.GetCurrentUiCustomizer();
            output.Theme = await uiCustomizer.GetUiSettings();

            if (output.Theme.Theme == null)
            {
                output.Theme.Theme = AppConsts.DefaultTheme;
            }

            // Tenant fields stay null for host sessions, where TenantId has no value.
            if (AbpSession.TenantId.HasValue)
            {
                var tenant = await GetCurrentTenantAsync();
                output.Tenant = ObjectMapper.Map<TenantLoginInfoDto>(tenant);

                // When another tenant is impersonating this session, that tenant is looked up by
                // id and mapped the same way.
                if (AbpSession.ImpersonatorTenantId.HasValue)
                {
                    var impersonatorTenant = await TenantManager.FindByIdAsync(AbpSession.ImpersonatorTenantId.Value);
                    output.ImpersonatorTenant = ObjectMapper.Map<TenantLoginInfoDto>(impersonatorTenant);
                }
            }

            if (AbpSession.UserId.HasValue)
            {
                var user = await GetCurrentUserAsync();
                output.User = ObjectMapper.Map<UserLoginInfoDto>(user);

                if (AbpSession.ImpersonatorUserId.HasValue)
                {
                    var impersonatorUser = await UserManager.FindByIdAsync(AbpSession.ImpersonatorUserId.Value.ToString());
                    output.ImpersonatorUser = ObjectMapper.Map<UserLoginInfoDto>(impersonatorUser);
                }
            }

            return output;
        }

        public async Task<UpdateUserSignInTokenOutput> UpdateUserSignInToken()
        {
            var user = await GetCurrentUserAsync();
            // A fresh token is set first; when an impersonator exists, it is set again carrying
            // the impersonator's encoded identifier.
            user.SetSignInToken();
            var impersonatorUser = await GetImpersonatorUserAsync();

            if (impersonatorUser != null)
            {
                user.SetSignInToken(impersonatorUser.ToUserIdentifier().ToUserIdentifierString());
            }

            // Host users have no tenant id, so EncodedTenantId is an empty string instead of an
            // encrypted value.
            return new UpdateUserSignInTokenOutput
            {
                SignInToken = user.SignInToken,
                EncodedUserId = user.ToUserIdentifier().ToUserIdentifierString(),
                EncodedTenantId = user.TenantId.HasValue ? SimpleStringCipher.Instance.Encrypt(user.TenantId.Value.ToString()) : "",
            };
        }

        protected virtual async Task<User> GetImpersonatorUserAsync()
        {
            // Scopes the unit of work to the impersonator's tenant, which may differ from the
            // current one, so the lookup is filtered by that tenant; returns null when no one is
            // impersonating.
            using (UnitOfWorkManager.Current.SetTenantId(AbpSession.ImpersonatorTenantId))
            {
                var impersonatorUser = AbpSession.ImpersonatorUserId == null
                    ? null
                    : await UserManager.FindByIdAsync(AbpSession.ImpersonatorUserId.Value.ToString());
                return impersonatorUser;
            }
        }
    }
}
