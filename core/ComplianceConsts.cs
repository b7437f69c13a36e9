namespace Peltafen.Compliance
{
    public class ComplianceConsts
    {
        public const string LocalizationSourceName = "Compliance";
    }
}
