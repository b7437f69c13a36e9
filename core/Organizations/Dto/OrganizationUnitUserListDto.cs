/*
 * User summary mapped from User by matching property names, with the long user id as its key.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(User))]
    public class OrganizationUnitUserListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }
    }
}
