using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// A risk matrix of the tenant: what it evaluates (a person, customer or supplier), the segments it serves, its
    /// concepts and the data set columns it reads and calculates; also its due diligence setup (the tree of the
    /// steps, as JSON) and the file that goes with it.
    /// </summary>
    [EntityTypeConfiguration(typeof(MatrixConfigurationConfiguration))]
    public partial class MatrixConfiguration : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string TargetEntity { get; set; }

        public virtual bool UseProccessing { get; set; }

        public virtual string ExternalKey { get; set; }

        public virtual Guid? BinaryObjectId { get; set; }

        public virtual BinaryObject BinaryObject { get; set; }

        public virtual DueDilligenceSetup DueDilligenceSetup { get; set; } = new DueDilligenceSetup();

        public virtual MatrixConfigurationStatus Status { get; set; }

        public virtual string[] Segments { get; set; } = new string[0];

        /// <summary>
        /// The calculated columns (of DataSetColumns) whose values come from a column of another data set.
        /// </summary>
        public virtual string[] SourceDataSetColumns { get; set; } = new string[0];

        public virtual DataSetColumn[] DataSetColumns { get; set; } = new DataSetColumn[0];

        public virtual ConceptCollection Concepts { get; set; } = new ConceptCollection();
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
            builder.Property(m => m.DataSetColumns).HasJsonConversion();
            builder.Property(m => m.Concepts).HasJsonConversion();
            builder.Ignore(m => m.Record);
        }
    }
}
