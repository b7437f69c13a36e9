using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Segments;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    /// <summary>
    /// The evaluations' data: the unit of work's context they save on, the rows of a batch configuration, and the
    /// matrices as evaluated, kept a day.
    /// </summary>
    public partial class RiskAssessmentService
    {
        private static readonly IMemoryCache CacheManager = new MemoryCache(new MemoryCacheOptions());

        public IDbContextProvider<ComplianceDbContext> DbContextProvider { get; set; }

        public IDbContextResolver DbContextResolver { get; set; }

        public IConnectionStringResolver ConnectionStringResolver { get; set; }

        public IDataLookupService DataLookupService { get; set; }

        /// <summary>
        /// Where the database time of the service's reads is added up.
        /// </summary>
        public TSegment Segment { get; set; }

        public ComplianceDbContext CreateContext()
        {
            return DbContextProvider.GetDbContext();
        }

        /// <summary>
        /// A context of the service's own, outside any unit of work; the caller disposes it.
        /// </summary>
        public ComplianceDbContext GetContext()
        {
            return DbContextResolver.Resolve<ComplianceDbContext>(ConnectionStringResolver.GetNameOrConnectionString(new ConnectionStringResolveArgs(MultiTenancySides.Host)), null);
        }

        /// <summary>
        /// The batch configuration with its matrix as evaluated and its segment (none for a wildcard).
        /// </summary>
        public async Task<RiskAssessmentBatchConfig> GetRiskAssessmentConfigurationAsync(ComplianceDbContext cntx, long configId)
        {
            var config = await cntx.RiskAssessmentBatchConfigs.FirstAsync(x => x.Id == configId);
            config.Matrix = await GetMatrixConfigurationAsync(cntx, config.MatrixConfigurationId);
            if (!RiskAssessmentBatchConfig.IsSegmentWildcard(config.SegmentName))
            {
                var segments = await LocalizationManager.GetSegmentsAsync(new SearchCriteria(QueryType.All, config.TenantId));
                config.Segment = segments.First(x => x.Name == config.SegmentName);
            }

            return config;
        }

        /// <summary>
        /// Reads the rows of the query, then runs the action on each in turn.
        /// </summary>
        public async Task Execute(DbQuery query, Action<DbQueryRow> action)
        {
            var stopwatch = Stopwatch.StartNew();
            var rows = await DataLookupService.GetRowsAsync(query);
            Segment?.AddQuery(stopwatch.Elapsed);

            foreach (var row in rows)
            {
                action(row);
            }
        }

        /// <summary>
        /// A smart evaluation reevaluates everything when its first pass evaluated nobody.
        /// </summary>
        public bool ShouldExecuteCompleteMatrixReevaluation(int evaluated)
        {
            return evaluated == 0;
        }

        /// <summary>
        /// The configuration as evaluated, with a record of its own for the stored row.
        /// </summary>
        protected MatrixConfiguration At(MatrixConfiguration configuration)
        {
            configuration.Record = new RiskMatrixRecord();
            return configuration;
        }
    }
}
