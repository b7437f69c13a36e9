/*
 * The latest lines of the web log, as one string.
 */
namespace Peltafen.Compliance.Logging.Dto
{
    public class GetLatestWebLogsOutput
    {
        public string LatestWebLogLines { get; set; }
    }
}
