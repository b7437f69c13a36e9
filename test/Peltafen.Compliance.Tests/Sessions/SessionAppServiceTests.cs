/*
 * Checks the session application service against the test base's current session: login
 * information names the admin user of the Default tenant with the default theme, and a refreshed
 * sign-in token is returned and also stored on that user's row.
 */
using System.Threading.Tasks;
using Peltafen.Compliance.Sessions;
using Xunit;

namespace Peltafen.Compliance.Tests.Sessions
{
    public class SessionAppServiceTests : ComplianceTestBase
    {
        private readonly ISessionAppService _sessionAppService;

        public SessionAppServiceTests()
        {
            _sessionAppService = Resolve<ISessionAppService>();
        }

        [Fact]
        public async Task GetCurrentLoginInformations_for_a_tenant_user_returns_user_tenant_and_application()
        {
            var output = await _sessionAppService.GetCurrentLoginInformations();

            Assert.Equal("admin", output.User.UserName);
            Assert.Equal("Default", output.Tenant.TenancyName);
            Assert.False(string.IsNullOrEmpty(output.Application.Version));
            Assert.Equal(AppConsts.DefaultTheme, output.Theme.Theme);
        }

        [Fact]
        public async Task UpdateUserSignInToken_stores_a_new_token_and_encodes_the_ids()
        {
            var output = await _sessionAppService.UpdateUserSignInToken();

            Assert.False(string.IsNullOrEmpty(output.SignInToken));
            // Expected form is user id, "@", tenant id; user 2 in tenant 1 gives "2@1".
            Assert.Equal(AbpSession.UserId + "@" + AbpSession.TenantId, output.EncodedUserId);
            Assert.NotEmpty(output.EncodedTenantId);
            // Reads the token back through a separate context, so this passes only if the service
            // saved it to the user's row.
            Assert.Equal(output.SignInToken, UsingDbContext(context => context.Users.Find(AbpSession.UserId.Value).SignInToken));
        }
    }
}
