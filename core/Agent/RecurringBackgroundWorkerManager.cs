/*
 * Runs workers on recurring timers, with one timer for each pair of worker type and id. Schedule
 * resolves a worker, lets the caller initialize it, then starts a timer whose callback calls Run.
 * Run awaits the worker and logs any failure as a warning. The shared timer map lets a later
 * Schedule replace a pair's timer, lets Remove stop one pair and lets Dispose stop every timer.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Abp.Dependency;
using Castle.Core.Logging;

namespace Peltafen.Compliance.Agent
{
    public class RecurringBackgroundWorkerManager : IRecurringBackgroundWorkerManager, ISingletonDependency, IDisposable
    {
        private readonly IIocResolver _iocResolver;
        /// <summary>
        /// The key pairs the worker type with the caller's id, so the same id under two worker
        /// types gets two separate timers.
        /// </summary>
        private readonly ConcurrentDictionary<(Type, long), Timer> _timers = new();

        public RecurringBackgroundWorkerManager(IIocResolver iocResolver)
        {
            _iocResolver = iocResolver;
        }

        public ILogger Logger { get; set; } = NullLogger.Instance;

        public void Schedule<T>(long id, bool runOnStart, int dueTime, int period, Action<T> initialize) where T : IRecurringBackgroundWorker
        {
            var worker = _iocResolver.Resolve<T>();
            initialize(worker);
            // dueTime and period are in milliseconds, and runOnStart makes the first run
            // immediate. Because Run is async void, the callback returns at the first await, so a
            // run that lasts longer than period overlaps the next one.
            var timer = new Timer(_ => Run(worker), null, runOnStart ? 0 : dueTime, period);
            _timers.AddOrUpdate((typeof(T), id), timer, (_, previous) =>
            {
                // Scheduling a pair again disposes its old timer, so the old one does not keep
                // firing beside the new one.
                previous.Dispose();
                return timer;
            });
        }

        public void Remove<T>(long id) where T : IRecurringBackgroundWorker
        {
            if (_timers.TryRemove((typeof(T), id), out var timer))
            {
                timer.Dispose();
            }
        }

        public void Dispose()
        {
            foreach (var timer in _timers.Values)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Every exception is caught here, because an exception escaping an async void method would
        /// reach no caller.
        /// </summary>
        private async void Run(IRecurringBackgroundWorker worker)
        {
            try
            {
                await worker.DoWorkAsync();
            }
            catch (Exception exception)
            {
                Logger.Warn(exception.ToString(), exception);
            }
        }
    }
}
