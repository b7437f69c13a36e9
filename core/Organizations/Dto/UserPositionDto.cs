/*
 * Key, code and name of a UserPosition, mapped by name; the position's other fields are not
 * exposed.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(UserPosition))]
    public class UserPositionDto : EntityDto<long>
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
