/*
 * Built-in role names; host and tenant admin share the string Admin and are told apart by the
 * role's tenant, while User and Leader are listed only for tenants.
 */
namespace Peltafen.Compliance.Authorization.Roles
{
    public static class StaticRoleNames
    {
        public static class Host
        {
            public const string Admin = "Admin";
        }

        public static class Tenants
        {
            public const string Admin = "Admin";

            public const string User = "User";

            public const string Leader = "Leader";
        }
    }
}
