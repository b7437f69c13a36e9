namespace Peltafen.Compliance.Documents
{
    public interface IDocumentManager
    {
    }
}
