namespace Peltafen.Compliance.Errors
{
    public static class Texts
    {
        public static class FileManager
        {
            public const string ImportFailedMessage = "The import failed: the request names no known import configuration.";
        }
    }
}
