/*
 * Fields for a new country; IvaCondition, IsActive and FlagCode are not among them.
 */
namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    public class CreateCountryInput
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public bool IsInternational { get; set; }

        public int IvaRegion { get; set; }

        public string Region { get; set; }
    }
}
