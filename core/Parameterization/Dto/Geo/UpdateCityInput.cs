/*
 * Editable city fields with a nullable Id. Name, codes, coordinates and state can change; the AFIP
 * codes and province cannot.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class UpdateCityInput
    {
        public long? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public decimal AFIPLatitude { get; set; }

        public decimal AFIPLongiude { get; set; }

        public long StateID { get; set; }
    }
}
