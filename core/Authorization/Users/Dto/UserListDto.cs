/*
 * Row shape for a user list: identity, name, contact details, active flag and roles.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Authorization.Users.Dto
{
    public class UserListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Each role is wrapped in a UserListRoleDto that carries only its name.
        /// </summary>
        public List<UserListRoleDto> Roles { get; set; }
    }

    public class UserListRoleDto
    {
        public string RoleName { get; set; }
    }
}
