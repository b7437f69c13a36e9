namespace Peltafen.Compliance.Notifications.Dto
{
    public class WorkerNotificationData
    {
        /// <summary>
        /// The id of the user to notify.
        /// </summary>
        public string User { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }
    }
}
