/*
 * Row shape for tenant listings, filled by AutoMapper from Tenant through AutoMapFrom, plus three
 * helper types for a postal address, a contact person and a country name. Matching property names
 * on Tenant decide what gets copied; the nested objects group the address and contact details.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    [AutoMapFrom(typeof(Tenant))]
    public class TenantListDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }

        public string Services { get; set; }

        public bool IsActive { get; set; }

        public int? EditionId { get; set; }

        public DateTime? SubscriptionEndDateUtc { get; set; }

        public bool IsInTrialPeriod { get; set; }

        public DateTime CreationTime { get; set; }

        public string TenantCode { get; set; }

        public string CompanyRegistrationNumber { get; set; }

        public string Headquarter { get; set; }

        public string Industry { get; set; }

        public string Website { get; set; }

        /// <summary>
        /// Starts as an empty instance, as do the four below, so code reading a list row finds
        /// these objects non-null unless something replaces them.
        /// </summary>
        public TenantAddressDto MailingAddress { get; set; } = new TenantAddressDto();

        /// <summary>
        /// CO1, RM and WF share one contact shape.
        /// </summary>
        public TenantContactDto CO1 { get; set; } = new TenantContactDto();

        public TenantContactDto RM { get; set; } = new TenantContactDto();

        public TenantContactDto WF { get; set; } = new TenantContactDto();

        public TenantCountryDto CountryWF { get; set; } = new TenantCountryDto();
    }

    public class TenantAddressDto
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string District { get; set; }

        public string City { get; set; }
    }

    public class TenantContactDto
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string MobilePhone { get; set; }

        public string LandLine { get; set; }

        public string Position { get; set; }
    }

    public class TenantCountryDto
    {
        public string CountryName { get; set; }
    }
}
