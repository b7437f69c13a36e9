/*
 * Issues JWT bearer tokens. Authenticate finds the tenancy name for the session's tenant, logs in
 * through LogInManager, and turns any result other than success into the helper's exception. On
 * success it signs a token over the login identity's claims, using the Authentication:JwtBearer
 * configuration section.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.AspNetCore.Mvc.Controllers;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Peltafen.Compliance.Authorization;

namespace Peltafen.Compliance.Web.Controllers
{
    public class AuthenticateModel
    {
        public string UserNameOrEmailAddress { get; set; }

        public string Password { get; set; }
    }

    public class AuthenticateResultModel
    {
        public string AccessToken { get; set; }

        /// <summary>
        /// Derived from the same span as the token's expiry, so it matches the token's lifetime.
        /// </summary>
        public int ExpireInSeconds { get; set; }

        public long UserId { get; set; }
    }

    [Route("api/[controller]/[action]")]
    public class TokenAuthController : AbpController
    {
        private readonly LogInManager _logInManager;
        private readonly ITenantCache _tenantCache;
        private readonly AbpLoginResultTypeHelper _abpLoginResultTypeHelper;
        private readonly IConfiguration _configuration;

        public TokenAuthController(
            LogInManager logInManager,
            ITenantCache tenantCache,
            AbpLoginResultTypeHelper abpLoginResultTypeHelper,
            IConfiguration configuration)
        {
            _logInManager = logInManager;
            _tenantCache = tenantCache;
            _abpLoginResultTypeHelper = abpLoginResultTypeHelper;
            _configuration = configuration;
        }

        /// <summary>
        /// Logs in to the tenant of the Abp.TenantId header (the host without it) and returns a bearer token.
        /// </summary>
        [HttpPost]
        public async Task<AuthenticateResultModel> Authenticate([FromBody] AuthenticateModel model)
        {
            // A tenant id that the cache does not know yields a null name, which is the same as a
            // host login.
            var tenancyName = AbpSession.TenantId.HasValue ? _tenantCache.GetOrNull(AbpSession.TenantId.Value)?.TenancyName : null;
            var loginResult = await _logInManager.LoginAsync(model.UserNameOrEmailAddress, model.Password, tenancyName);
            if (loginResult.Result != AbpLoginResultType.Success)
            {
                // Throwing here means a failed login never reaches token creation.
                throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(loginResult.Result, model.UserNameOrEmailAddress, tenancyName);
            }

            var jwt = _configuration.GetSection("Authentication:JwtBearer");
            // ExpirationHours defaults to 24 when it is not set. For example, 24 hours is returned
            // as 86400 in ExpireInSeconds.
            var expiration = TimeSpan.FromHours(jwt.GetValue("ExpirationHours", 24));
            var token = new JwtSecurityToken(
                issuer: jwt["Issuer"],
                audience: jwt["Audience"],
                claims: loginResult.Identity.Claims,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.Add(expiration),
                signingCredentials: new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["SecurityKey"])), SecurityAlgorithms.HmacSha256));

            return new AuthenticateResultModel
            {
                AccessToken = new JwtSecurityTokenHandler().WriteToken(token),
                ExpireInSeconds = (int)expiration.TotalSeconds,
                UserId = loginResult.User.Id
            };
        }
    }
}
