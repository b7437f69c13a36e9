/*
 * Describes a tenant's batch risk evaluation and a concept function record.
 * RiskAssessmentBatchConfig stores the matrix id and the segment name, while its Matrix and
 * Segment objects are not persisted and must be set by whoever loads the config. Its getters then
 * feed a batch run: the data source named after TargetEntity, the filtering mode, the segment
 * filters and the matrix. RiskMatrixConceptFunction keeps a function name with its parameters,
 * which its entity configuration stores as JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// A batch evaluation: every person, customer or supplier (of the segment, unless it is a wildcard) evaluated by a
    /// matrix, on demand or each month on a day and hour.
    /// </summary>
    [Table("RiskAssessmentBatchConfigs")]
    public class RiskAssessmentBatchConfig : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string TargetEntity { get; set; }

        public virtual string SegmentName { get; set; }

        public virtual long MatrixConfigurationId { get; set; }

        public virtual RiskAssessmentMethodType Method { get; set; }

        public virtual bool IsRecurrent { get; set; }

        public virtual int DayOfMonth { get; set; }

        public virtual TimeSpan Hour { get; set; }

        public virtual Guid RecurringTaskId { get; set; }

        public virtual DateTime? LastExecutionTime { get; set; }

        /// <summary>
        /// Not stored; GetMatrixConfiguration returns this as set, so it stays null until a caller
        /// assigns it.
        /// </summary>
        [NotMapped]
        public MatrixConfiguration Matrix { get; set; }

        [NotMapped]
        public Segment Segment { get; set; }

        /// <summary>
        /// No segment, or "*", stands for every segment.
        /// </summary>
        public static bool IsSegmentWildcard(string segmentName)
        {
            // For example null, "", "   " and "*" all count as wildcards, while "Retail" does not.
            return string.IsNullOrWhiteSpace(segmentName) || segmentName == "*";
        }

        public DataSource GetDataSource()
        {
            return new DataSource { Name = TargetEntity, TenantId = TenantId };
        }

        public RiskAssessmentFilteringOption GetFilteringOption()
        {
            // With no Segment the lifted comparison null > 0 is false, so the result is None;
            // Predicate needs a segment with at least one filter.
            return Segment?.Filters.Count > 0 ? RiskAssessmentFilteringOption.Predicate : RiskAssessmentFilteringOption.None;
        }

        public IEnumerable<SegmentFilter> GetFilteringPredicate()
        {
            // Reads Segment.Filters without a null check, so it is meant for the Predicate case
            // reported by GetFilteringOption.
            return Segment.Filters;
        }

        public MatrixConfiguration GetMatrixConfiguration()
        {
            return Matrix;
        }
    }

    /// <summary>
    /// A function a matrix's concepts use, with the parameters they give it.
    /// </summary>
    [Table("RiskMatrixConceptFunctions")]
    [EntityTypeConfiguration(typeof(RiskMatrixConceptFunctionConfiguration))]
    public class RiskMatrixConceptFunction : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// The matrix.
        /// </summary>
        public virtual long ConceptId { get; set; }

        public virtual string Name { get; set; }

        public virtual FunctionParameterCollection Parameters { get; set; } = new FunctionParameterCollection();
    }

    internal class RiskMatrixConceptFunctionConfiguration : IEntityTypeConfiguration<RiskMatrixConceptFunction>
    {
        public void Configure(EntityTypeBuilder<RiskMatrixConceptFunction> builder)
        {
            // The whole parameter collection is kept as one JSON value in a single column.
            builder.Property(f => f.Parameters).HasJsonConversion();
        }
    }
}
