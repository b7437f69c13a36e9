using System;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job put off: from the inbox its JobId and the date; for the engine the job (ChoiceTargetId).
    /// </summary>
    public class PosponeJob
    {
        public long JobId { get; set; }

        public long ChoiceTargetId { get; set; }

        public DateTime? PostponedUntil { get; set; }
    }
}
