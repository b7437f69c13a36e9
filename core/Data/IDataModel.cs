namespace Peltafen.Compliance.Data
{
    public interface IDataModel
    {
    }
}
