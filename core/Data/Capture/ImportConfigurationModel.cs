/*
 * The plain-text import model stored as JSON; all its members come from its base.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class ImportConfigurationModel : ImportConfigurationBaseModel
    {
    }
}
