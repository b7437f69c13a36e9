using System.IO;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Storage
{
    /// <summary>
    /// Where a tenant's files are kept by default: the backups beside its import files.
    /// </summary>
    public class DefaultTenantStorageInformation
    {
        public string BackupDirectoryPath { get; set; }
    }

    public static class TenantStorageExtensions
    {
        public static DefaultTenantStorageInformation GetDefaultTenantStorageInformation(this Tenant tenant)
        {
            return new DefaultTenantStorageInformation
            {
                BackupDirectoryPath = Path.Combine(tenant.ImportFilesDirectory, "Backup") + Path.DirectorySeparatorChar
            };
        }
    }
}
