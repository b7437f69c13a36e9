using Abp.Domain.Services;

namespace Peltafen.Compliance.Documents
{
    public class DocumentManager : DomainService, IDocumentManager
    {
    }
}
