using System.Collections.Generic;

namespace Peltafen.Compliance.Documents.Dto
{
    /// <summary>
    /// The names of the levels and organization units a document type is distributed to.
    /// </summary>
    public class DistributionSelectDto
    {
        public List<string> Levels { get; set; }

        public List<string> OrganizationUnits { get; set; }
    }
}
