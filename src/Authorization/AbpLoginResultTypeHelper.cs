/*
 * Turns a failed login result into a localized message and wraps it in a user-facing exception
 * whose title is the generic login-failed text. The exception method gets its detail from the
 * message method, so the title and detail stay consistent for every result type.
 */
using System;
using Abp.Authorization;
using Abp.Dependency;
using Abp.UI;

namespace Peltafen.Compliance.Authorization
{
    /// <summary>
    /// Used to get error messages for a <see cref="AbpLoginResultType"/>.
    /// </summary>
    public class AbpLoginResultTypeHelper : ComplianceServiceBase, ITransientDependency
    {
        /// <summary>
        /// A user-facing "login failed" exception whose details say why the attempt failed.
        /// </summary>
        public Exception CreateExceptionForFailedLoginAttempt(AbpLoginResultType result, string usernameOrEmailAddress, string tenancyName)
        {
            return new UserFriendlyException(L("LoginFailed"), CreateLocalizedMessageForFailedLoginAttempt(result, usernameOrEmailAddress, tenancyName));
        }

        /// <summary>
        /// Picks a localized text for the failure. Only some cases use tenancyName or
        /// usernameOrEmailAddress as a format argument; the rest ignore both.
        /// </summary>
        public string CreateLocalizedMessageForFailedLoginAttempt(AbpLoginResultType result, string usernameOrEmailAddress, string tenancyName)
        {
            switch (result)
            {
                // A wrong user name and a wrong password return the same text, so the caller
                // cannot tell which of the two failed.
                case AbpLoginResultType.InvalidUserNameOrEmailAddress:
                case AbpLoginResultType.InvalidPassword:
                    return L("InvalidUserNameOrPassword");
                case AbpLoginResultType.InvalidTenancyName:
                    return L("ThereIsNoTenantDefinedWithName{0}", tenancyName);
                case AbpLoginResultType.TenantIsNotActive:
                    return L("TenantIsNotActive", tenancyName);
                case AbpLoginResultType.UserIsNotActive:
                    return L("UserIsNotActiveAndCanNotLogin", usernameOrEmailAddress);
                // Any result type not listed above, including future ones, falls back to the
                // generic login-failed text.
                default:
                    return L("LoginFailed");
            }
        }
    }
}
