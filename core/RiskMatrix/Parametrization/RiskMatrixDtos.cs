/*
 * DTOs for configuring risk matrices and assessment batches. Read DTOs map from the
 * MatrixConfiguration and RiskAssessmentBatchConfig entities, and edit inputs map back to them
 * through AutoMapper attributes. Each edit DTO extends its input with extra read-only data, so a
 * form loaded for editing can be sent back as input. The batch config types chain by inheritance:
 * the edit input, then the list DTO, then the edit DTO.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// Copied from MatrixConfiguration by matching member names.
    /// </summary>
    [AutoMapFrom(typeof(MatrixConfiguration))]
    public class MatrixConfigurationDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string TargetEntity { get; set; }

        public MatrixConfigurationStatus Status { get; set; }

        public string[] Segments { get; set; }

        /// <summary>
        /// AutoMapper matches members by name, so UseProccessing must keep the same spelling as the
        /// entity's member.
        /// </summary>
        public bool UseProccessing { get; set; }

        public string ExternalKey { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// Maps into MatrixConfiguration on save. Its arrays and Concepts start empty, so an input that
    /// omits them gives empty collections rather than null.
    /// </summary>
    [AutoMapTo(typeof(MatrixConfiguration))]
    public class MatrixConfigurationEditInput : EntityDto<long>
    {
        public string Name { get; set; }

        public string TargetEntity { get; set; }

        public MatrixConfigurationStatus Status { get; set; }

        public string[] Segments { get; set; } = new string[0];

        public string[] SourceDataSetColumns { get; set; } = new string[0];

        public DataSetColumn[] DataSetColumns { get; set; } = new DataSetColumn[0];

        public ConceptCollection Concepts { get; set; } = new ConceptCollection();

        public bool UseProccessing { get; set; }

        public string ExternalKey { get; set; }
    }

    /// <summary>
    /// Adds the concept functions and the data set names that the edit form shows on top of every
    /// editable member.
    /// </summary>
    [AutoMapFrom(typeof(MatrixConfiguration))]
    public class MatrixConfigurationEditDto : MatrixConfigurationEditInput
    {
        public MatrixConceptFunctionDto[] Functions { get; set; }

        public string[] DataSets { get; set; }
    }

    public class MatrixConceptFunctionDto
    {
        public string Function { get; set; }

        /// <summary>
        /// The parameters are held as one string, not as a structured list.
        /// </summary>
        public string Parameters { get; set; }
    }

    public class RiskMatrixDataSetRequestInput
    {
        /// <summary>
        /// The parameterless form allows the object to be created empty and filled in later.
        /// </summary>
        public RiskMatrixDataSetRequestInput()
        {
        }

        /// <summary>
        /// Asks for a target entity's data sets within a tenant. A null tenant id is stored as
        /// given.
        /// </summary>
        public RiskMatrixDataSetRequestInput(string targetEntity, int? tenantId)
        {
            TargetEntity = targetEntity;
            TenantId = tenantId;
        }

        public string TargetEntity { get; set; }

        public int? TenantId { get; set; }
    }

    public class GetParameterOptionsInput
    {
        public string FunctionName { get; set; }

        public string ParameterName { get; set; }

        public string Key { get; set; }
    }

    [AutoMapFrom(typeof(RiskAssessmentBatchConfig))]
    public class RiskAssessmentBatchConfigEditDto : RiskAssessmentBatchConfigDto
    {
        public RiskAssessmentBatchConfigSegmentDto[] Segments { get; set; }

        public RiskAssessmentBatchConfigAssessmentDto[] Matrixes { get; set; }
    }

    [AutoMapTo(typeof(RiskAssessmentBatchConfig))]
    public class RiskAssessmentBatchConfigEditInput : EntityDto<long>
    {
        public string Name { get; set; }

        public string TargetEntity { get; set; }

        public string SegmentName { get; set; }

        public long MatrixConfigurationId { get; set; }

        public RiskAssessmentMethodType Method { get; set; }

        public bool IsRecurrent { get; set; }

        public int DayOfMonth { get; set; }

        /// <summary>
        /// A TimeSpan, so it holds minutes and seconds as well as the hour.
        /// </summary>
        public TimeSpan Hour { get; set; }
    }

    [AutoMapFrom(typeof(RiskAssessmentBatchConfig))]
    public class RiskAssessmentBatchConfigDto : RiskAssessmentBatchConfigEditInput
    {
        public DateTime? LastExecutionTime { get; set; }

        public bool IsDeleted { get; set; }
    }

    public class RiskAssessmentBatchConfigSegmentDto
    {
        public string Name { get; set; }

        /// <summary>
        /// The segment is described by a list of filters.
        /// </summary>
        public List<SegmentFilter> Filter { get; set; }
    }

    public class RiskAssessmentBatchConfigAssessmentDto
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Segment names given as strings.
        /// </summary>
        public string[] Segments { get; set; }
    }
}
