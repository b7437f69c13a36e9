/*
 * Defines the shapes in which risk assessments leave the service. An assessment carries its
 * per-concept values; the details of a customer or supplier carry the matrices of its kind; and a
 * request and reply load assessments in bulk. The concept and details types are filled by
 * AutoMapper from entities with members of the same names.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix.Operational
{
    public class RiskAssessmentDto : EntityDto<long>
    {
        public long MatrixConfigurationId { get; set; }

        public string TargetEntity { get; set; }

        /// <summary>
        /// EntityId is read together with TargetEntity. The person, customer and supplier ids below
        /// are nullable, so each can be absent.
        /// </summary>
        public long EntityId { get; set; }

        public long? PersonId { get; set; }

        public long? CustomerId { get; set; }

        public long? SupplierId { get; set; }

        /// <summary>
        /// Result and GoodResult are nullable decimals, so an assessment can carry no score at all.
        /// </summary>
        public bool Valid { get; set; }

        public decimal? Result { get; set; }

        public decimal? GoodResult { get; set; }

        public string Output { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Starts as an empty list, so concepts can be added without a null check.
        /// </summary>
        public List<RiskAssessmentConceptDto> Concepts { get; set; } = new List<RiskAssessmentConceptDto>();
    }

    /// <summary>
    /// AutoMapper copies members of matching names from RiskAssessmentConcept.
    /// </summary>
    [AutoMapFrom(typeof(RiskAssessmentConcept))]
    public class RiskAssessmentConceptDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string ShortName { get; set; }

        public string VariableId { get; set; }

        /// <summary>
        /// Nullable, like ValueLevel below; a concept can lack these values.
        /// </summary>
        public decimal? Igr { get; set; }

        public string ValueId { get; set; }

        public string ValueKey { get; set; }

        public string ValueText { get; set; }

        public int? ValueLevel { get; set; }

        public string OperationalDecision { get; set; }
    }

    /// <summary>
    /// A customer or supplier with the matrices of its kind that have not assessed it yet.
    /// </summary>
    [AutoMapFrom(typeof(Customer), typeof(Supplier))]
    public class RiskAssessmentDetailsDto : EntityDto<long>
    {
        /// <summary>
        /// The person id and the matrix id are both nullable and may be missing.
        /// </summary>
        public long? PersonId { get; set; }

        public long? MatrixConfigurationId { get; set; }

        public string TargetEntity { get; set; }

        /// <summary>
        /// Starts null, because no initializer is given.
        /// </summary>
        public List<MatrixConfigurationDto> Matrixes { get; set; }
    }

    public class LoadAssessmentsInput
    {
        public long MatrixId { get; set; }

        public string MatrixTargetEntity { get; set; }

        /// <summary>
        /// Defaults to an empty array, so a request without ids means zero entities rather than
        /// null.
        /// </summary>
        public long[] Ids { get; set; } = new long[0];
    }

    public class LoadAssessmensOutput
    {
        /// <summary>
        /// Assessments are returned as an array wrapped in this output.
        /// </summary>
        public RiskAssessmentDto[] Assessments { get; set; }
    }
}
