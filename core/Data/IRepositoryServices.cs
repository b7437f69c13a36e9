namespace Peltafen.Compliance.Data
{
    public interface IRepositoryServices
    {
    }
}
