/*
 * Read view of a City that can be built two ways: by AutoMapper through the attribute, or by
 * MapCity.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Parameterization.Dto.Geo
{
    [AutoMapFrom(typeof(City))]
    public class CityDto : EntityDto<long>
    {
        public long CountryId { get; set; }

        public long StateId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public bool IsActive { get; set; }

        public string BankName { get; set; }

        public int AFIPcode { get; set; }

        public int AFIPManagement { get; set; }

        public decimal AFIPLatitude { get; set; }

        public decimal AFIPLongiude { get; set; }

        public string AFIPProvince { get; set; }

        public string AFIPState { get; set; }

        /// <summary>
        /// Copies every City property except TenantId and the audit fields. A property added to
        /// both classes must also be added here, or MapCity drops it while the AutoMapper path
        /// carries it, and the two results differ. A null city throws NullReferenceException.
        /// </summary>
        public static CityDto MapCity(City city)
        {
            return new CityDto
            {
                Id = city.Id, CountryId = city.CountryId, StateId = city.StateId, Code = city.Code, Name = city.Name, SubCode = city.SubCode,
                IsActive = city.IsActive, BankName = city.BankName, AFIPcode = city.AFIPcode, AFIPManagement = city.AFIPManagement,
                AFIPLatitude = city.AFIPLatitude, AFIPLongiude = city.AFIPLongiude, AFIPProvince = city.AFIPProvince, AFIPState = city.AFIPState
            };
        }
    }
}
