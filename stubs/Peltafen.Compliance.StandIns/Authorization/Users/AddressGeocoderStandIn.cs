// Stand-in for a geocoding service, which these machines can't reach and which has no map data here: it finds
// no address.
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Authorization.Users
{
    public class AddressGeocoderStandIn : IAddressGeocoder, ITransientDependency
    {
        public Task<(double Latitude, double Longitude)?> GeocodeAsync(string address)
        {
            return Task.FromResult<(double Latitude, double Longitude)?>(null);
        }
    }
}
