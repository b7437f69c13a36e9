/*
 * Input naming a document type, user Ids and a level and organization unit selection;
 * AllocateDistribution treats a null selection as empty.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Documents.Dto
{
    public class DistributionInputDto
    {
        public long DocumentTypeId { get; set; }

        public List<long> Users { get; set; }

        public DistributionSelectDto Select { get; set; }
    }
}
