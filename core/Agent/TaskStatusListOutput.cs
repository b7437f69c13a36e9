/*
 * List result holding task status entities together with a count.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Agent
{
    public class TaskStatusListOutput
    {
        public int Count { get; set; }

        public List<TaskStatus> Items { get; set; }
    }
}
