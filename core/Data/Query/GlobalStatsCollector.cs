/*
 * Measures how much a segment's database time and query count grow over a span. The constructor
 * snapshots both counters. Each Collect returns the growth since that snapshot, so repeated calls
 * all measure from the same start.
 */
using System;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// The database time and queries of a segment since the collector was made.
    /// </summary>
    public class GlobalStatsCollector : IDisposable
    {
        private readonly TSegment _segment;
        private readonly TimeSpan _dbTime;
        private readonly int _queries;

        public GlobalStatsCollector(TSegment segment)
        {
            _segment = segment;
            // Baselines for Collect; e.g. 2s and 10 queries here, then 5s and 14 queries at
            // Collect, gives 4 queries in 3s.
            _dbTime = segment.DbTime;
            _queries = segment.Queries;
        }

        public Task<EFComplianceDbStats> Collect()
        {
            return Task.FromResult(new EFComplianceDbStats { DbTime = _segment.DbTime - _dbTime, Queries = _segment.Queries - _queries });
        }

        public void Dispose()
        {
        }
    }

    public class EFComplianceDbStats
    {
        public TimeSpan DbTime { get; set; }

        public int Queries { get; set; }

        public override string ToString()
        {
            // Renders e.g. "4 queries in 00:00:03".
            return $"{Queries} queries in {DbTime}";
        }
    }
}
