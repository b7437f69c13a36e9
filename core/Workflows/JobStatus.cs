/*
 * Job states as distinct bit values, which Flags lets combine; for example, Taken | Postponed is
 * 20.
 */
using System;

namespace Peltafen.Compliance.Workflows
{
    [Flags]
    public enum JobStatus
    {
        Received = 1,
        Open = 2,
        Taken = 4,
        Escalated = 8,
        Postponed = 16,
        Finalized = 32,
        Cancelled = 64
    }
}
