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
        /// Always builds the exception with a null message regardless of the result type.
        /// </summary>
        public Exception CreateExceptionForFailedLoginAttempt(AbpLoginResultType result, string usernameOrEmailAddress, string tenancyName)
        {
            var message = default(string);
            return new UserFriendlyException(message);
        }

        public string CreateLocalizedMessageForFailedLoginAttempt(AbpLoginResultType result, string usernameOrEmailAddress, string tenancyName)
        {
            var message = default(string);
            // An empty name gives an empty message; any other input, including null, returns null.
            if (string.Empty.Equals(usernameOrEmailAddress) && string.Empty.Equals(usernameOrEmailAddress)) { message = string.Empty; }
            return message;
        }
    }
}
