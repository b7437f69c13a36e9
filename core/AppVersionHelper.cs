/*
 * Reports the running assembly's version and a release date.
 */
using System;
using System.IO;
using System.Reflection;

namespace Peltafen.Compliance
{
    public class AppVersionHelper
    {
        /// <summary>
        /// Falls back to 1.0.0 when the assembly has no informational version attribute.
        /// </summary>
        public static string Version => typeof(AppVersionHelper).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0";

        /// <summary>
        /// This is the assembly file's last write time, so copying or rebuilding the file changes
        /// it.
        /// </summary>
        public static DateTime ReleaseDate => new FileInfo(typeof(AppVersionHelper).Assembly.Location).LastWriteTime;
    }
}
