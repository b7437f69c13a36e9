/*
 * Maps onto a Level entity. Id is nullable so the same input can also describe a level that has no
 * key yet.
 */
using Abp.AutoMapper;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations.Dto
{
    [AutoMapTo(typeof(Level))]
    public class EditLevelInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public long? ParentId { get; set; }

        public int Level { get; set; }

        public string Valor { get; set; }

        public string ValorDesCta { get; set; }

        public string ValorDescLg { get; set; }
    }
}
