/*
 * Whether an import must map a column, may map it, or neither.
 */
namespace Peltafen.Compliance.Data
{
    public enum ImportRequirement
    {
        None,
        Required,
        Optional
    }
}
