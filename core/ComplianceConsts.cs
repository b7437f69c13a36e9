namespace Peltafen.Compliance
{
    public class ComplianceConsts
    {
        public const string LocalizationSourceName = "Compliance";

        public const string ApplicationName = "Peltafen.Compliance";

        public const string GdprDataCollectingDataTypeJson = "json";
    }
}
