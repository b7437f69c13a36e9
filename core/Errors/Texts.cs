/*
 * Fixed user-facing error texts, grouped by area in nested static classes. The outer class is
 * partial, so other declarations can add more groups.
 */
namespace Peltafen.Compliance.Errors
{
    public static partial class Texts
    {
        public static class Forms
        {
            public const string AccessInvalidFormMessage = "The form data does not belong to the form configuration";
        }

        public static class FileManager
        {
            public const string ImportFailedMessage = "The import failed: the request names no known import configuration.";
        }
    }
}
