/*
 * Fields for a new city, tied to its state by StateID. There is no CountryId, IsActive or
 * BankName.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class CreateCityInput
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public int AFIPcode { get; set; }

        public int AFIPManagement { get; set; }

        public decimal AFIPLatitude { get; set; }

        public decimal AFIPLongiude { get; set; }

        public string AFIPProvince { get; set; }

        public string AFIPState { get; set; }

        public long StateID { get; set; }
    }
}
