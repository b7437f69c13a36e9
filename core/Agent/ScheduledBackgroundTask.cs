namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// A task enqueued by name with its arguments whenever the time matches its schedule ("minute hour day-of-month
    /// month day-of-week", each a number or *).
    /// </summary>
    public class ScheduledBackgroundTask
    {
        public string Id { get; set; }

        public string Task { get; set; }

        public JobArgs TaskArguments { get; set; }

        public string ScheduleTime { get; set; }

        public bool ShowInRecurrentTasksList { get; set; }

        public string RealExecutionTime { get; set; }
    }
}
