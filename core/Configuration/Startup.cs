using Microsoft.Extensions.Configuration;

namespace Peltafen.Compliance.Configuration
{
    /// <summary>
    /// The host's configuration, set by the host at start, for code that reads it outside the container.
    /// </summary>
    public static class Startup
    {
        public static IConfiguration _appConfiguration;
    }
}
