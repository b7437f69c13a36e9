/*
 * Holds the string names under which notifications are defined and published. A publisher and a
 * definition match only when their strings are identical, so changing a value here breaks that
 * pairing for anything that already uses it.
 */
namespace Peltafen.Compliance.Notifications
{
    public static class AppNotificationNames
    {
        public const string GdprDataPrepared = "App.GdprDataPrepared";

        public const string DownloadInvalidImportUsers = "App.DownloadInvalidImportUsers";

        public const string WorkerNotification = "App.WorkerNotification";

        public const string AgentOperationFinished = "App.AgentOperationFinished";

        public const string AgentOperationFaulted = "App.AgentOperationFaulted";

        public const string Reader = "App.Documents.Reader";
    }
}
