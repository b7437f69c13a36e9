/*
 * One property's values before and after an entity change, both held as strings.
 */
namespace Peltafen.Compliance.Auditing.Dto
{
    public class EntityPropertyChangeDto
    {
        public long Id { get; set; }

        public string PropertyName { get; set; }

        public string PropertyTypeFullName { get; set; }

        public string OriginalValue { get; set; }

        public string NewValue { get; set; }
    }
}
