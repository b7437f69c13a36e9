using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Peltafen.Compliance.People;

namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// A type of document a customer or supplier presents, asked from the risk level RiskLevel on; its parent
    /// entry is its category.
    /// </summary>
    public class DefinedDocument : Descriptive
    {
        public virtual WsRiskLevel RiskLevel { get; set; }
    }

    public interface IDefinedDocumentRepository : IRepository<DefinedDocument, long>
    {
        Task<List<DefinedDocument>> GetDocumentTypesAsync(WsRiskLevel riskLevel);
    }
}
