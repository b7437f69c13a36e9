/*
 * Checks that each failed-login result type yields its own localized message, with the user name
 * or the tenancy name filled in from the arguments.
 */
using Abp.Authorization;
using Peltafen.Compliance.Authorization;
using Xunit;

namespace Peltafen.Compliance.Tests.Authorization
{
    public class AbpLoginResultTypeHelperTests : ComplianceTestBase
    {
        [Theory]
        [InlineData(AbpLoginResultType.UserIsNotActive, "User bob is not active and can not log in.")]
        [InlineData(AbpLoginResultType.InvalidTenancyName, "There is no tenant defined with name acme")]
        [InlineData(AbpLoginResultType.TenantIsNotActive, "Tenant acme is not active.")]
        public void Each_failure_reason_has_its_own_message(AbpLoginResultType result, string expected)
        {
            var helper = Resolve<AbpLoginResultTypeHelper>();

            // Both names are passed every time, but each message uses only the one it needs: the
            // user name when the user is inactive, and the tenancy name in the tenant cases.
            Assert.Equal(expected, helper.CreateLocalizedMessageForFailedLoginAttempt(result, "bob", "acme"));
        }
    }
}
