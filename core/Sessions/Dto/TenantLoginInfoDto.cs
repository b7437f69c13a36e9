/*
 * A tenant's integer id, tenancy name and display name, copied by AutoMapper from the Tenant
 * entity.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Sessions.Dto
{
    [AutoMapFrom(typeof(Tenant))]
    public class TenantLoginInfoDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }
    }
}
