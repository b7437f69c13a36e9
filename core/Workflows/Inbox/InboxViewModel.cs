using System.Collections.Generic;
using Peltafen.Compliance.Organizations.Dto;

namespace Peltafen.Compliance.Workflows.Inbox
{
    /// <summary>
    /// The user's inboxes: the units the user is in and those the user leads.
    /// </summary>
    public class InboxViewModel
    {
        public bool AmILeader { get; set; }

        public IEnumerable<long> MyLeaderOn { get; set; }

        public List<UserOUnit> OrganizationUnits { get; set; }
    }
}
