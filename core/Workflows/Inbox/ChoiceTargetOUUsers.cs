using System.Collections.Generic;

namespace Peltafen.Compliance.Workflows.Inbox
{
    /// <summary>
    /// The users of the unit a choice target sends a job to.
    /// </summary>
    public class ChoiceTargetOUUsers
    {
        public string OUName { get; set; }

        public List<UserIdInfo> Users { get; set; }
    }
}
