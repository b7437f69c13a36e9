/*
 * Names the entity whose dynamic properties are to be listed.
 */
namespace Peltafen.Compliance.DynamicEntityProperties.Dto
{
    public class DynamicEntityPropertyGetAllInput
    {
        public string EntityFullName { get; set; }
    }
}
