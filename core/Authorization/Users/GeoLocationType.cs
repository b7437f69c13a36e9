/*
 * How a user's coordinates were obtained; the geocoding job sets Address.
 */
namespace Peltafen.Compliance.Authorization.Users
{
    public enum GeoLocationType
    {
        None,
        Manual,
        Address
    }
}
