/*
 * Where an import's data comes from: a plain-text file or an API.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public enum ImportType
    {
        PlainText,
        Api
    }
}
