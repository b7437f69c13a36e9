/*
 * Edits a state's name and codes, and can move it to another country.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class UpdateStateInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string SubCode { get; set; }

        public long CountryID { get; set; }
    }
}
