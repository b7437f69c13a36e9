using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix.Operational
{
    /// <summary>
    /// An evaluation of an entity (person, customer or supplier) by a matrix: the values of its concepts, the risk
    /// (the highest bad concept), its level (Output) and its good counterpart. The entity is also kept as the concept
    /// "Target", under the entity's key, by which its earlier assessments are found.
    /// </summary>
    [Table("RiskAssessments")]
    public class RiskAssessment : CreationAuditedEntity<long>, IMustHaveTenant
    {
        public const string TargetConceptName = "Target";

        private long _entityId;
        private string _hash;
        private Concept _resultItem;

        public RiskAssessment()
        {
        }

        public RiskAssessment(MatrixConfiguration matrix, ComplianceDbServices services)
        {
            Matrix = matrix;
            TenantId = matrix.TenantId;
            MatrixConfigurationId = matrix.Record.Id;
            TargetEntity = matrix.TargetEntity;
            OutputId = Guid.NewGuid();
        }

        public virtual int TenantId { get; set; }

        public virtual long MatrixConfigurationId { get; set; }

        public virtual string TargetEntity { get; set; }

        public virtual long EntityId
        {
            get => _entityId;
            set
            {
                _entityId = value;
                PersonId = TargetEntity == MatrixTargetEntity.Person ? value : null;
                CustomerId = TargetEntity == MatrixTargetEntity.Customer ? value : null;
                SupplierId = TargetEntity == MatrixTargetEntity.Supplier ? value : null;
                if (IsTransient() && Concepts.All(c => c.Name != TargetConceptName))
                {
                    var key = TargetEntity == MatrixTargetEntity.Person ? GetPersonKey(value) : GetOrganizationKey(value);
                    Concepts.Add(new RiskAssessmentConcept { Name = TargetConceptName, VariableId = key });
                }
            }
        }

        public virtual long? PersonId { get; set; }

        public virtual long? CustomerId { get; set; }

        public virtual long? SupplierId { get; set; }

        /// <summary>
        /// The matrix and the values it gave; equal hashes are an unchanged risk.
        /// </summary>
        public virtual string MatrixHash
        {
            get => Matrix == null ? _hash : Matrix.Record.CalculateHash() + ":" + string.Join(";", Concepts.Where(c => c.Name != TargetConceptName).OrderBy(c => c.Name).Select(c => $"{c.Name}={c.Igr}"));
            set => _hash = value;
        }

        public virtual Guid? OutputId { get; set; }

        public virtual string Output { get; set; }

        public virtual bool Valid { get; set; }

        public virtual decimal? Result { get; set; }

        public virtual string ResultConcept { get; set; }

        public virtual decimal? GoodResult { get; set; }

        public virtual string GoodResultConcept { get; set; }

        [Column("Peformance")]
        public virtual string PeformanceData { get; set; }

        public virtual ICollection<RiskAssessmentConcept> Concepts { get; set; } = new List<RiskAssessmentConcept>();

        [NotMapped]
        public MatrixConfiguration Matrix { get; set; }

        /// <summary>
        /// The concept that gave the risk; its level of the risk is the output.
        /// </summary>
        [NotMapped]
        public Concept ResultItem
        {
            get => _resultItem;
            set
            {
                _resultItem = value;
                Output = value?.Classify(Result)?.Name;
            }
        }

        [NotMapped]
        public Concept GoodResultItem { get; set; }

        [NotMapped]
        public object Peformance
        {
            get => PeformanceData;
            set => PeformanceData = value?.ToJson();
        }

        [NotMapped]
        public ComputationResult ComputationResult => Result == null ? null : new ComputationResult(Result.Value);

        public static string GetPersonKey(long personId)
        {
            return $"{MatrixTargetEntity.Person}#{personId}";
        }

        public static string GetOrganizationKey(long organizationId)
        {
            return $"Organization#{organizationId}";
        }

        /// <summary>
        /// The first value of the concept, as text; a stored assessment whose concepts were not read gives its stored
        /// risk (or good result) for a bad (or good) concept.
        /// </summary>
        public string GetConceptFirstValue(Concept concept)
        {
            if (concept == null)
            {
                return null;
            }

            var value = Concepts.FirstOrDefault(c => c.Name == concept.Name);
            if (value != null)
            {
                return value.Igr?.ToString();
            }

            return concept.ValueType == RiskAssessmentValueTypes.BadType ? ResultConcept : concept.ValueType == RiskAssessmentValueTypes.GoodType ? GoodResultConcept : null;
        }
    }

    /// <summary>
    /// The value of a concept in an assessment: a number (its risk index), or the data set column value it matched.
    /// </summary>
    [Table("RiskAssessmentConcepts")]
    [EntityTypeConfiguration(typeof(RiskAssessmentConceptConfiguration))]
    public class RiskAssessmentConcept : Entity<long>
    {
        private Concept _concept;

        public virtual long RiskAssessmentId { get; set; }

        public virtual RiskAssessment RiskAssessment { get; set; }

        public virtual string Name { get; set; }

        public virtual string VariableId { get; set; }

        public virtual decimal? Igr { get; set; }

        public virtual string ValueId { get; set; }

        public virtual string ValueKey { get; set; }

        public virtual string ValueText { get; set; }

        public virtual int? ValueLevel { get; set; }

        [NotMapped]
        public Concept Concept
        {
            get => _concept;
            set
            {
                _concept = value;
                Name = value?.Name;
                VariableId = value?.VariableId;
            }
        }

        [NotMapped]
        public object Value
        {
            get => Igr;
            set
            {
                if (value is DataSetColumnValue columnValue)
                {
                    ValueId = columnValue.Id;
                    ValueKey = columnValue.Descriptor.Key;
                    ValueText = columnValue.Descriptor.Name;
                    ValueLevel = columnValue.Descriptor.Level;
                    Igr = columnValue.Igr;
                }
                else
                {
                    Igr = value == null ? null : Concept.ToDecimal(value);
                }
            }
        }
    }

    internal class RiskAssessmentConceptConfiguration : IEntityTypeConfiguration<RiskAssessmentConcept>
    {
        public void Configure(EntityTypeBuilder<RiskAssessmentConcept> builder)
        {
            builder.HasOne(c => c.RiskAssessment).WithMany(a => a.Concepts).HasForeignKey(c => c.RiskAssessmentId);
            builder.Navigation(c => c.RiskAssessment).AutoInclude();
        }
    }
}
