/*
 * View of an ABP OrganizationUnit, which fills Id, ParentId, Code and DisplayName by name. Name,
 * MemberCount, RoleCount, the avatar paths and UnitAddress have no source there and stay at their
 * defaults unless assigned after mapping.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Organizations;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(OrganizationUnit))]
    public class OrganizationUnitDto : EntityDto<long>
    {
        public long? ParentId { get; set; }

        public string Code { get; set; }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public int MemberCount { get; set; }

        public int RoleCount { get; set; }

        public string AvatarPath { get; set; }

        public string AvatarThumbPath { get; set; }

        public string UnitAddress { get; set; }
    }
}
