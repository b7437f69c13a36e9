/*
 * Gives risk matrix evaluation what it needs from the context: matrices as records built from
 * matrix configurations, the entity set a matrix targets, and a ComplianceDbServices holder made
 * on first use. That holder reaches the data lookup service and the concept function manager
 * through ABP's container.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Abp.Dependency;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        /// <summary>
        /// Created on the first read of Services and kept for the rest of the context's life.
        /// </summary>
        private ComplianceDbServices _services;

        public virtual DbSet<RiskAssessment> RiskAssessments { get; set; }

        public virtual DbSet<RiskAssessmentConcept> RiskAssessmentConcepts { get; set; }

        public virtual DbSet<RiskAssessmentBatchConfig> RiskAssessmentBatchConfigs { get; set; }

        public virtual DbSet<RiskAssessmentBatchHistory> RiskAssessmentBatchHistories { get; set; }

        public virtual DbSet<RiskAssessmentBatchJob> RiskAssessmentBatchJobs { get; set; }

        public virtual DbSet<RiskMatrixConceptFunction> RiskMatrixConceptFunctions { get; set; }

        /// <summary>
        /// The stored matrices.
        /// </summary>
        public IQueryable<RiskMatrixRecord> RiskMatrix => MatrixConfigurations.Select(m => new RiskMatrixRecord { Id = m.Id, Configuration = m });

        /// <summary>
        /// The services risk matrix evaluations on this context read their data through.
        /// </summary>
        [NotMapped]
        public ComplianceDbServices Services => _services ??= new ComplianceDbServices(this);

        /// <summary>
        /// The entities a matrix evaluates: persons, customers or suppliers.
        /// </summary>
        public IQueryable<DataModelEntity> Entities(MatrixConfiguration matrix)
        {
            // Customer and Supplier targets pick their own sets, and any other target gets
            // Persons; a matrix with target Supplier, for example, evaluates Suppliers.
            return matrix.TargetEntity switch
            {
                MatrixTargetEntity.Customer => Customers,
                MatrixTargetEntity.Supplier => Suppliers,
                _ => Persons
            };
        }
    }

    /// <summary>
    /// Holds the context and resolves the evaluation services from ABP's container.
    /// </summary>
    public class ComplianceDbServices
    {
        public ComplianceDbServices(ComplianceDbContext context)
        {
            Context = context;
        }

        public ComplianceDbContext Context { get; }

        /// <summary>
        /// Resolved from IocManager.Instance on each read rather than held, so two reads may not
        /// return the same instance.
        /// </summary>
        public IDataLookupService DataLookupService => IocManager.Instance.Resolve<IDataLookupService>();

        public IRiskMatrixConceptFunctionManager Functions => IocManager.Instance.Resolve<IRiskMatrixConceptFunctionManager>();
    }
}
