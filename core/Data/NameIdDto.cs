/*
 * Pairs an id of any type with a display name.
 */
namespace Peltafen.Compliance.Data
{
    public class NameIdDto<T>
    {
        public T Id { get; set; }

        public string Name { get; set; }
    }
}
