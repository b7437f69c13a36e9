using System;

namespace Peltafen.Compliance.Agent
{
    public interface IRecurringBackgroundWorkerManager
    {
        /// <summary>
        /// Runs a new T, set up by initialize, after dueTime milliseconds (at once with runOnStart) and then every
        /// period milliseconds, in place of the T scheduled under the same id.
        /// </summary>
        void Schedule<T>(long id, bool runOnStart, int dueTime, int period, Action<T> initialize) where T : IRecurringBackgroundWorker;

        void Remove<T>(long id) where T : IRecurringBackgroundWorker;
    }
}
