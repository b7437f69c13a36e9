/*
 * What an option mapping points at; only repository options exist.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public enum OptionMappingType
    {
        Repository
    }
}
