using System;
using System.Threading;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// A stretch of a job's work shared by the services doing it: the database time and queries they add up.
    /// </summary>
    public class TSegment
    {
        private long _dbTicks;
        private int _queries;

        public TimeSpan DbTime => TimeSpan.FromTicks(Interlocked.Read(ref _dbTicks));

        public int Queries => _queries;

        public void AddQuery(TimeSpan elapsed)
        {
            Interlocked.Add(ref _dbTicks, elapsed.Ticks);
            Interlocked.Increment(ref _queries);
        }
    }
}
