/*
 * A city's name paired with its AFIPcode.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class GeoCity
    {
        public string Name { get; set; }

        public int AFIPcode { get; set; }
    }
}
