namespace Peltafen.Compliance.Platform
{
    public static class PlatformConsts
    {
        /// <summary>
        /// The name shown for the company of a person of no company of the group.
        /// </summary>
        public const string COSName = "COS";
    }
}
