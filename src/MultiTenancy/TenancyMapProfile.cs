using Abp.Application.Services.Dto;
using Abp.Runtime.Security;
using AutoMapper;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.MultiTenancy
{
    public class TenancyMapProfile : Profile
    {
        public TenancyMapProfile()
        {
            // The connection string is kept encrypted; the edit form shows it plain, as UpdateTenant takes it.
            CreateMap<Tenant, TenantEditDto>()
                .ForMember(d => d.ConnectionString, o => o.MapFrom(t => string.IsNullOrEmpty(t.ConnectionString) ? null : SimpleStringCipher.Instance.Decrypt(t.ConnectionString)));
            CreateMap<User, NameValueDto<long>>()
                .ForMember(d => d.Name, o => o.MapFrom(u => u.FullName))
                .ForMember(d => d.Value, o => o.MapFrom(u => u.Id));
        }
    }
}
