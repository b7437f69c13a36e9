/*
 * Adds the capture sets to the context: repositories, import configurations and their API
 * settings, column option mappings and last imported positions. No model configuration goes with
 * them here.
 */
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.Capture;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        public virtual DbSet<Repository> Repositories { get; set; }

        public virtual DbSet<ImportConfiguration> ImportConfiguration { get; set; }

        public virtual DbSet<ImportConfigurationApi> ImportConfigurationApis { get; set; }

        public virtual DbSet<RepositoryColumnOptionsMappings> RepositoryColumnOptionsMappings { get; set; }

        public virtual DbSet<LastImportedPosition> LastImportedPosition { get; set; }
    }
}
