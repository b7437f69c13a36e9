/*
 * Names of the application's own user roles, kept as constants so role lookups use the same
 * strings.
 */
namespace Peltafen.Compliance.Authorization.Roles
{
    public static class ComplianceRoleNames
    {
        public static class User
        {
            public const string Operations = "Operations";

            public const string ConfigurationOnly = "ConfigurationOnly";
        }
    }
}
