/*
 * Maps onto an OrganizationUnit but carries only Id and DisplayName, so the code and parent stay
 * as they were.
 */
using Abp.AutoMapper;
using Abp.Organizations;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapTo(typeof(OrganizationUnit))]
    public class UpdateOrganizationUnitInput
    {
        public long Id { get; set; }

        public string DisplayName { get; set; }
    }
}
