using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// The body of a push to the import API: the configuration it is for, and its rows (under Data, or under the
    /// configuration's ListPath).
    /// </summary>
    public class ImportConfigurationApiArrayData
    {
        public Guid ConfigurationId { get; set; }

        public List<JsonElement> Data { get; set; }
    }
}
