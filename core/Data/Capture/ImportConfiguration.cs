using System.Collections.Generic;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Data.Capture
{
    public class ImportConfiguration
    {
        public List<PlainTextImportConfiguration> ImportConfigurations { get; set; } = new();

        public List<ScheduleBase> Schedules { get; set; } = new();
    }
}
