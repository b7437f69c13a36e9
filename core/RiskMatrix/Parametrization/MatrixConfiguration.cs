using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// A risk matrix of the tenant, as far as the people area reads it: its due diligence setup (the tree of the steps,
    /// as JSON) and the file that goes with it.
    /// </summary>
    [EntityTypeConfiguration(typeof(MatrixConfigurationConfiguration))]
    public class MatrixConfiguration : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string TargetEntity { get; set; }

        public virtual bool UseProccessing { get; set; }

        public virtual string ExternalKey { get; set; }

        public virtual Guid? BinaryObjectId { get; set; }

        public virtual BinaryObject BinaryObject { get; set; }

        public virtual DueDilligenceSetup DueDilligenceSetup { get; set; } = new DueDilligenceSetup();
    }

    public class DueDilligenceSetup
    {
        public string Json { get; set; }
    }

    internal class MatrixConfigurationConfiguration : IEntityTypeConfiguration<MatrixConfiguration>
    {
        public void Configure(EntityTypeBuilder<MatrixConfiguration> builder)
        {
            builder.OwnsOne(m => m.DueDilligenceSetup);
        }
    }
}
