namespace Peltafen.Compliance.Data.Capture
{
    public class PlainTextImportConfiguration
    {
    }
}
