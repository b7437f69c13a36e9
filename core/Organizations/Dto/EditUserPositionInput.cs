/*
 * Maps onto UserPosition but carries only Code and Name, so Order, level, unit and role are not
 * set through it.
 */
using Abp.AutoMapper;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapTo(typeof(UserPosition))]
    public class EditUserPositionInput
    {
        public long? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
