using Microsoft.Extensions.DependencyInjection;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Identity
{
    /// <summary>
    /// Registers ASP.NET Core Identity's services (options, hasher, validators, normalizer); the
    /// stores and managers themselves are registered by ABP's conventions.
    /// </summary>
    public static class IdentityRegistrar
    {
        public static void Register(IServiceCollection services)
        {
            services.AddLogging();
            services.AddIdentityCore<User>().AddRoles<Role>();
        }
    }
}
