using Abp.Logging;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Writes a line of an agent task's log, headed by the task's name, execution and progress.
    /// </summary>
    public class TaskLogger : TaskStatus
    {
        public LogSeverity Severity { get; set; }

        public void TaskBegin(string title)
        {
            Write($"==== {title} ====");
        }

        public void TaskLog(string message)
        {
            Write(message);
        }

        private void Write(string message)
        {
            LogHelper.Logger.Log(Severity, $"[{TaskName} {Id}] tenant {TenantId}, user {User}, {TaskState} {Percentage}%: {message}");
        }
    }
}
