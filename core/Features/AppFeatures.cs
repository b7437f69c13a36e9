/*
 * Feature names, one per module or reference list, all under the CompliancePlatform prefix.
 * Features are looked up by these exact strings, so changing a value renames the feature.
 */
namespace Peltafen.Compliance.Features
{
    public static class AppFeatures
    {
        public const string Countries = "CompliancePlatform.Countries";
        public const string MainActivity = "CompliancePlatform.MainActivity";
        public const string Banks = "CompliancePlatform.Banks";
        public const string Businesses = "CompliancePlatform.Businesses";
        public const string Clients = "CompliancePlatform.Clients";
        public const string AuthorizedPeople = "CompliancePlatform.AuthorizedPeople";
        public const string IntermediaryPeople = "CompliancePlatform.IntermediaryPeople";
        public const string SuspiciousOriginProfiles = "CompliancePlatform.SuspiciousOriginProfiles";
        public const string CurrencyValuations = "CompliancePlatform.CurrencyValuations";
        public const string TFTModule = "CompliancePlatform.TFTModule";
        public const string PycModule = "CompliancePlatform.PycModule";
    }
}
