using System.Threading.Tasks;

namespace Peltafen.Compliance.Authorization.Users
{
    /// <summary>
    /// The tax authority's register of tax plates.
    /// </summary>
    public interface ITaxPlateRegistry
    {
        Task<bool> IsRegisteredAsync(string taxPlate);
    }
}
