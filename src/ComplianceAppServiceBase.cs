/*
 * Base class for application services, giving them injected managers, data access and HTTP
 * context, plus helpers that resolve the current tenant and user from AbpSession. It also builds
 * error responses that wrap a target and message in a ResultErrorDTO with a status code. The
 * constructor sets the localization source first, so L() calls in this class and its subclasses
 * resolve against the application's own texts.
 */
using Abp.Application.Services;
using Abp.IdentityFramework;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Abp.Zero.Configuration;
using Microsoft.AspNetCore.Http;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Authorization.Users;
using Abp.BackgroundJobs;
using Abp.EntityFrameworkCore;
using Abp.Events.Bus.Entities;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance
{
    /// <summary>
    /// Derive your application services from this class.
    /// </summary>
    public abstract partial class ComplianceAppServiceBase : ApplicationService
    {
        public TenantManager TenantManager { get; set; }

        public UserManager UserManager { get; set; }

        public IBackgroundJobManager BackgroundJobManager { get; set; }

        public IDbContextProvider<ComplianceDbContext> DbContextProvider { get; set; }

        public IHttpContextAccessor HttpContextAccessor { get; set; }

        protected ComplianceAppServiceBase()
        {
            // L() looks keys up in this source, so it must be set before any localized message,
            // such as the one in GetCurrentTenantIdOrCrash, is built.
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }
        
        protected virtual Tenant GetCurrentTenant()
        {
            // AbpSession.GetTenantId() throws when the session has no tenant, so this helper only
            // suits tenant-scoped calls.
            return TenantManager.GetById(AbpSession.GetTenantId());
        }

        protected virtual Task<Tenant> GetCurrentTenantAsync()
        {
            return TenantManager.GetByIdAsync(AbpSession.GetTenantId());
        }

        protected virtual int GetCurrentTenantIdOrCrash()
        {
            // Unlike GetCurrentTenant, the null tenant is checked here and reported as a
            // user-friendly, localized exception rather than a generic error.
            if (AbpSession.TenantId == null)
            {
                throw new Abp.UI.UserFriendlyException(L("TenantRequiredDescription"));
            }
            return (int)AbpSession.TenantId;
        }

        protected virtual async Task<User> GetCurrentUserAsync()
        {
            // GetUserId() throws when nobody is logged in, and the Identity lookup takes a string
            // key. The null check covers a session id that matches no stored user.
            var user = await UserManager.FindByIdAsync(AbpSession.GetUserId().ToString());
            if (user == null)
            {
                throw new Exception("There is no current user!");
            }

            return user;
        }

        protected virtual User GetCurrentUser()
        {
            // Synchronous twin of GetCurrentUserAsync, with the same failure cases.
            var user = UserManager.FindById(AbpSession.GetUserId().ToString());
            if (user == null)
            {
                throw new Exception("There is no current user!");
            }

            return user;
        }

        protected virtual void CheckErrors(IdentityResult identityResult)
        {
            // A failed IdentityResult becomes an exception carrying localized error texts, while a
            // successful result passes through silently.
            identityResult.CheckErrors(LocalizationManager);
        }

        /// <summary>
        /// This returns rather than throws, so the caller must return the result from its action
        /// for the 400 to reach the client, with a body shaped as {error:{target, message}}.
        /// </summary>
        protected virtual ObjectResult BadRequest(string target, string message)
        {
            return new ObjectResult(new ResultErrorDTO
            {
                error = new ResultErrorDTO.Error
                {
                    target = target,
                    message = message
                }
            })
            {
                StatusCode = StatusCodes.Status400BadRequest
            };
        }

        /// <summary>
        /// The body carries only the target and a generic message; the exception itself goes to the
        /// log, not to the client.
        /// </summary>
        protected virtual ObjectResult InternalServerError(string target, Exception e)
        {
            Logger.Error(e.Message, e);
            return new ObjectResult(new ResultErrorDTO
            {
                error = new ResultErrorDTO.Error
                {
                    target = target,
                    message = "Internal Server Error"
                }
            })
            {
                StatusCode = StatusCodes.Status500InternalServerError
            };
        }

    }
}
