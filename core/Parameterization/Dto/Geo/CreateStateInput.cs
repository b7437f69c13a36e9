/*
 * Fields for a new state, tied to its country by CountryID.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class CreateStateInput
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string SubCode { get; set; }

        public long CountryID { get; set; }
    }
}
