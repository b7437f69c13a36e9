/*
 * The application's version and release date, and a map from feature names to whether each feature
 * is on.
 */
using System;
using System.Collections.Generic;

namespace Peltafen.Compliance.Sessions.Dto
{
    public class ApplicationInfoDto
    {
        public string Version { get; set; }

        public DateTime ReleaseDate { get; set; }

        public Dictionary<string, bool> Features { get; set; }
    }
}
