/*
 * Holds the string constants for the shared parametrization catalogues. Routes names each
 * catalogue, Permissions builds each permission name by joining the Parametrization prefix, a dot
 * and the route, and All lists the names the authorization provider turns into tenant-only
 * children of the Parametrization permission.
 */
namespace Peltafen.Compliance.Authorization
{
    /// <summary>
    /// The names of the common data repositories and the permissions that open them.
    /// </summary>
    public static class AuthorizationCommons
    {
        public const string Parametrization = "Commons.Parametrization";

        public static class Routes
        {
            public const string Country = "Country";
            public const string State = "State";
            public const string MainActivity = "MainActivity";
            public const string Bank = "Bank";
            public const string Business = "Business";
            public const string Subsidiary = "Subsidiary";
            public const string Client = "Client";
            public const string AuthorizedPerson = "AuthorizedPerson";
            public const string IntermediaryPerson = "IntermediaryPerson";
            public const string SuspiciousOriginProfile = "SuspiciousOriginProfile";
            public const string CurrencyValuation = "CurrencyValuation";
        }

        public static class Permissions
        {
            /// <summary>
            /// Joined at compile time from constants, so these can be used in attributes; for
            /// example Country becomes Commons.Parametrization.Country.
            /// </summary>
            public const string Country = Parametrization + "." + Routes.Country;
            public const string MainActivity = Parametrization + "." + Routes.MainActivity;
            public const string Bank = Parametrization + "." + Routes.Bank;
            public const string Business = Parametrization + "." + Routes.Business;
            public const string Subsidiary = Parametrization + "." + Routes.Subsidiary;
            public const string Client = Parametrization + "." + Routes.Client;
            public const string AuthorizedPerson = Parametrization + "." + Routes.AuthorizedPerson;
            public const string IntermediaryPerson = Parametrization + "." + Routes.IntermediaryPerson;
            public const string SuspiciousOriginProfile = Parametrization + "." + Routes.SuspiciousOriginProfile;
            public const string CurrencyValuation = Parametrization + "." + Routes.CurrencyValuation;

            /// <summary>
            /// A static readonly array, not a constant; its order is the order in which the child
            /// permissions are defined, and the provider registers only names listed here, so a new
            /// catalogue needs an entry both above and here.
            /// </summary>
            public static readonly string[] All =
            {
                Country, MainActivity, Bank, Business, Subsidiary, Client, AuthorizedPerson, IntermediaryPerson, SuspiciousOriginProfile, CurrencyValuation
            };
        }
    }
}
