/*
 * Input naming one job by its JobId and the priority to give it.
 */
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows.Inbox
{
    public class JobSetPriorityInput
    {
        public long JobId { get; set; }

        public PriorityType Priority { get; set; }
    }
}
