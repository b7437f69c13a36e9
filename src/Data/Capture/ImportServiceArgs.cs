/*
 * Serializable payload that the job launcher builds for each import request and the background job
 * reads, naming the tenant, the user, the configuration, the file and its source and backup
 * folders.
 */
using System;
using Abp;

namespace Peltafen.Compliance.Data.Capture
{
    [Serializable]
    public class ImportServiceArgs
    {
        public int TenantId { get; set; }
        public string TenancyName { get; set; }
        public string ExecutionId { get; set; }
        public UserIdentifier UserIdentifier { get; set; }

        public long ImportConfigurationId { get; set; }
        public string FileName { get; set; }

        public string SourceDirectory { get; set; }
        public string BackupDirectory { get; set; }
    }
}
