/*
 * Repository for DefinedDocument rows keyed by long. It adds one query for the document types a
 * risk level requires.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.People;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public class DefinedDocumentRepository : ComplianceRepositoryBase<DefinedDocument, long>, IDefinedDocumentRepository
    {
        public DefinedDocumentRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// The active document types asked at the risk level.
        /// </summary>
        public Task<List<DefinedDocument>> GetDocumentTypesAsync(WsRiskLevel riskLevel)
        {
            // The comparison uses the enum's numeric order, so a type defined at a lower level is
            // also returned for every higher level. Results are sorted by Name.
            return GetAll().Where(d => d.IsActive && d.RiskLevel <= riskLevel).OrderBy(d => d.Name).ToListAsync();
        }
    }
}
