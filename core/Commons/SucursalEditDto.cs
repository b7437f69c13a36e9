using Abp.AutoMapper;
using Peltafen.Compliance.Parameterization.Dto.Geo;

namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// A branch with its country, state, the cities of its state and the country's flag entry.
    /// </summary>
    [AutoMapFrom(typeof(Sucursal))]
    public class SucursalEditDto : SucursalDto
    {
        public CountryDto Country { get; set; }

        public StateDto State { get; set; }

        public CityDto[] Cities { get; set; }

        public DescriptiveDto PhoneCountryCode { get; set; }

        public DescriptiveDto Countries { get; set; }
    }
}
