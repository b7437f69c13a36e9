/*
 * Plain-text layouts: fields split by a delimiter, or read at fixed positions.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public enum ConfigurationType
    {
        PlainTextDelimiters,
        PlainTextFixedLength
    }
}
