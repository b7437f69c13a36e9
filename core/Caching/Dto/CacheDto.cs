/*
 * Carries one cache's name, the item type the caching service lists and clears by.
 */
namespace Peltafen.Compliance.Caching.Dto
{
    public class CacheDto
    {
        public string Name { get; set; }
    }
}
