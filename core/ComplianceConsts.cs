/*
 * Collects shared constant strings: the localization source and application names, a data type
 * name, relative API path pieces and a version tag.
 */
namespace Peltafen.Compliance
{
    public class ComplianceConsts
    {
        public const string LocalizationSourceName = "Compliance";

        public const string ApplicationName = "Peltafen.Compliance";

        public const string GdprDataCollectingDataTypeJson = "json";

        public const string InternalApiPath = "api/internals/";

        public const string NotificationsPath = "notifications/";

        public const string ApiVersion = "v1";
    }
}
