/*
 * Lets only the code, name and subcode change, by nullable Id.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class UpdateCountryInput
    {
        public long? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }
    }
}
