/*
 * How the rows sit in an API response; only a flat list exists.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public enum ApiImportListType
    {
        Flat
    }
}
