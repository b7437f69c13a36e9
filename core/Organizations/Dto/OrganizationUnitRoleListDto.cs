/*
 * Role summary mapped from Role; the int key of EntityDto matches the role's int id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Authorization.Roles;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(Role))]
    public class OrganizationUnitRoleListDto : EntityDto
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
