/*
 * Exposes the tree and avatar fields of OrganizationUnitDetails, copied by name. Id is the details
 * row's key, and OrganizationUnitId names the unit. The entity's other fields are not carried.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapFrom(typeof(OrganizationUnitDetails))]
    public class OrganizationUnitDetailsDto : EntityDto<long>
    {
        public long OrganizationUnitId { get; set; }

        public long? ParentId { get; set; }

        public string Parents { get; set; }

        public long? LevelId { get; set; }

        public bool IsInmediateChildren { get; set; }

        public bool IsInmediateParent { get; set; }

        public string AvatarPath { get; set; }

        public string AvatarThumbPath { get; set; }

        public string UnitAddress { get; set; }
    }
}
