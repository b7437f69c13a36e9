using System.Threading.Tasks;

namespace Peltafen.Compliance.Authorization.Users
{
    /// <summary>
    /// A geocoding service: the coordinates of a postal address, or null when it finds none.
    /// </summary>
    public interface IAddressGeocoder
    {
        Task<(double Latitude, double Longitude)?> GeocodeAsync(string address);
    }
}
