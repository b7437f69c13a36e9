/*
 * Read view of a Country, built either by AutoMapper or by MapCountry.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    [AutoMapFrom(typeof(Country))]
    public class CountryDto : EntityDto<long>
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public bool IsInternational { get; set; }

        public int IvaRegion { get; set; }

        public string Region { get; set; }

        public bool IvaCondition { get; set; }

        public bool IsActive { get; set; }

        public string FlagCode { get; set; }

        /// <summary>
        /// Copies all ten fields by hand. A field added to Country reaches callers of this method
        /// only once it is added here too. A null country throws NullReferenceException.
        /// </summary>
        public static CountryDto MapCountry(Country country)
        {
            return new CountryDto
            {
                Id = country.Id, Code = country.Code, Name = country.Name, SubCode = country.SubCode, IsInternational = country.IsInternational,
                IvaRegion = country.IvaRegion, Region = country.Region, IvaCondition = country.IvaCondition, IsActive = country.IsActive, FlagCode = country.FlagCode
            };
        }
    }
}
