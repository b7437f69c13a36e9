/*
 * Manages per-tenant risk matrix configurations and batch assessment configurations: it creates,
 * updates, soft-deletes, restores and lists them, and builds the catalog of data sets a matrix can
 * draw columns from. That catalog comes from three sources: the lookup data sets of every
 * segmented info service from LocalizationManager, the "Calculated" sets derived from existing
 * matrices' source columns, and one "Function" set per registered concept function. ExtendDataSet
 * then runs over every set as the last step. Batch jobs are launched only when no job is
 * unfinished. Assessments are either read back, with concepts re-enriched from the matrix's parsed
 * concept collection, or computed fresh after the peer services behind the matrix columns have
 * been notified.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using Peltafen.Compliance.Data;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Abp.Linq.Extensions;
using Abp.Application.Services.Dto;
using Microsoft.AspNetCore.Mvc;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.People.Customers;
using Abp.MultiTenancy;
using Peltafen.Compliance.Dto;
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People;
using Abp;
using Peltafen.Compliance.RiskMatrix.Functions;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.Data.Segments;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.RiskMatrix
{
    [AbpAuthorize]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class RiskMatrixApplicationService : ComplianceAppServiceBase, IRiskMatrixApplicationService
    {
        /// <summary>
        /// Gives direct context access for sets with no repository here (concept function rows,
        /// batch jobs), and is passed to concept functions when they resolve parameter options.
        /// </summary>
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;
        /// <summary>
        /// Starts a batch job for a batch configuration and reports the agent that runs it; only
        /// LaunchRiskAssessmentJob uses it.
        /// </summary>
        private readonly RiskAssessmentJobLauncher _jobLauncher;
        private readonly IRepository<Person, long> _personRepository;
        private readonly IRepository<Customer, long> _customerRepository;
        private readonly IRepository<Supplier, long> _supplierRepository;
        private readonly IRepository<MatrixConfiguration, long> _matrixConfigurationRepository;
        private readonly IRepository<RiskAssessmentBatchConfig, long> _riskAssessmentBatchConfigRepository;
        private readonly IRepository<RiskAssessment, long> _riskAssessmentRepository;
        private readonly IRepository<RiskAssessmentConcept, long> _riskAssessmentConceptRepository;

        public RiskMatrixApplicationService(
            IDbContextProvider<ComplianceDbContext> dbContextProvider,
            RiskAssessmentJobLauncher jobLauncher,
            IRepository<Person, long> personRepository,
            IRepository<Customer, long> customerRepository,
            IRepository<Supplier, long> supplierRepository,
            IRepository<MatrixConfiguration, long> matrixConfigurationRepository,
            IRepository<RiskAssessmentBatchConfig, long> riskAssessmentBatchConfigRepository,
            IRepository<RiskAssessment, long> riskAssessmentRepository,
            IRepository<RiskAssessmentConcept, long> riskAssessmentConceptRepository
            )
        {
            _dbContextProvider = dbContextProvider;
            _jobLauncher = jobLauncher;
            _personRepository = personRepository;
            _customerRepository = customerRepository;
            _supplierRepository = supplierRepository;
            _matrixConfigurationRepository = matrixConfigurationRepository;
            _riskAssessmentBatchConfigRepository = riskAssessmentBatchConfigRepository;
            _riskAssessmentRepository = riskAssessmentRepository;
            _riskAssessmentConceptRepository = riskAssessmentConceptRepository;
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task CreateOrUpdateMatrix(MatrixConfigurationEditInput input)
        {
            // The cast requires a tenant in the session; a null TenantId throws
            // InvalidOperationException here.
            int tenantId = (int)this.AbpSession.TenantId;
            // Id 0 marks a new matrix; any other Id is treated as an existing row to update.
            if (input.Id == 0)
            {
                await this.createMatrix(tenantId, input);
            }
            else
            {
                await this.updateMatrix(tenantId, input);
            }
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task DeleteMatrix(EntityDto<long> input)
        {
            // ABP's GetAsync throws EntityNotFoundException for an unknown id, so a missing matrix
            // fails here instead of silently succeeding.
            var config = await this._matrixConfigurationRepository.GetAsync(input.Id);

            // The entity carries IsDeleted and deletion audit fields, so this delete is a soft
            // delete that RecoverMatrix can undo.
            await this._matrixConfigurationRepository.DeleteAsync(config);
        }

        [HttpGet]
        public async Task<NameValue[]> GetDataSetColumnValueOptions(string serviceName, string dataSetName, string dataSetColumnName)
        {
            var segmentedServices = LocalizationManager.GetServices();

            // The first service whose Name equals serviceName (case-sensitive) answers; an unknown
            // name falls through to an empty array.
            foreach(ISegmentedInfoService info in segmentedServices)
            {
                if (info.Name == serviceName)
                {
                    return await info.GetDataSetColumnValueOptions(dataSetName, dataSetColumnName);
                }
            }

            return new NameValue[0];
        }

        [HttpPost]
        public async Task<DataSet[]> GetDataSets(RiskMatrixDataSetRequestInput input)
        {
            // Maps the target to an info kind: Person queries "Person", while Customer and
            // Supplier both query "Company" and differ only by the Type value passed on. Any other
            // target returns an empty array.
            if (input.TargetEntity == MatrixTargetEntity.Person)
            {
                return await GetDataSets("Person", input.TenantId);
            }
            else if (input.TargetEntity == MatrixTargetEntity.Customer)
            {
                return await GetDataSets("Company", input.TenantId, "Customer");
            }
            else if (input.TargetEntity == MatrixTargetEntity.Supplier)
            {
                return await GetDataSets("Company", input.TenantId, "Supplier");
            }

            return new DataSet[0];
        }

        /// <summary>
        /// Builds the data set catalog for one info kind. A null tenantId leaves the matrix query
        /// below unfiltered by tenant, and a null type skips every Type filter.
        /// </summary>
        async Task<DataSet[]> GetDataSets(string infoKind, int? tenantId, string type = null)
        {
            System.Collections.Generic.List<DataSet> dataSets = new System.Collections.Generic.List<DataSet>();

            var segmentedServices = LocalizationManager.GetServices();

            foreach (ISegmentedInfoService info in segmentedServices)
            {
                // Every service contributes, in the order LocalizationManager returns them, so
                // names may repeat across services.
                dataSets.AddRange(await info.GetLookupDataSets(new SearchCriteria(infoKind, tenantId)));
            }

            // Calculated sets, Type filtering and per-service visibility apply only to the Company
            // kind.
            if (infoKind == "Company")
            {
                // Copies the data set's service name onto each of its columns, so every column
                // records which service it came from.
                foreach (var dataSet in dataSets)
                {
                    foreach (var column in dataSet.Columns)
                    {
                        column.Service = dataSet.Service;
                    }
                }

                // Matrices of the given tenant, or of all tenants visible to the query when
                // tenantId is null; deleted rows are excluded explicitly as well.
                IQueryable<MatrixConfiguration> filteredConfigurations = (
                    from configuration in _matrixConfigurationRepository.GetAll().WhereIf(tenantId != null, (configuration) => configuration.TenantId == tenantId)
                        .Where((configuration) => !configuration.IsDeleted)
                    select configuration
                );

                // Flattens every matrix into (matrix name, source column) pairs, and the source
                // column is then looked up as a data set name. For example, matrix "A" with source
                // columns ["X","Y"] yields ("A","X") and ("A","Y").
                foreach (var sourceDataSetColumn in filteredConfigurations.SelectMany((config) => config.SourceDataSetColumns.Select((column) => new NameValue(config.Name, column))))
                {
                    // Only the first data set with that name is used; a pair with no matching data
                    // set adds nothing.
                    var dataSet = dataSets.Where(dataSet => dataSet.Name == sourceDataSetColumn.Value) .FirstOrDefault();

                    if(dataSet != null)
                    {
                        // Adds one "Calculated" set per matched pair, holding a single string
                        // column named after the matrix. Its Peer points back to the source set,
                        // that set's service and its first key column. First() throws if the
                        // source set has no key column.
                        dataSets.Add(new DataSet("Calculated", new Peltafen.Compliance.Data.InfoServices.DataSetColumn[] {
                            new Peltafen.Compliance.Data.InfoServices.DataSetColumn(sourceDataSetColumn.Name, "Información calculada", ColumnType.String) {
                                Peer = new PeerInfo()
                                {
                                    DataSet = dataSet.Name,
                                    Service = dataSet.Service,
                                    Key = dataSet.Columns.Where((dataSetColumn) => dataSetColumn.Key).Select((dataSetColumn) => dataSetColumn.Name).First(),
                                }
                            }
                        }) { Service = dataSet.Service });
                    }
                } 

                // Keeps only sets with a "Type" column whose Filter, cast to TextColumnFilter, has
                // a Value equal to type, so sets without a Type column are removed. Any other
                // filter type throws InvalidCastException.
                if (type != null)
                {
                    dataSets = dataSets.Where(x => x.Columns.Any((column) => column.Name == "Type") && ((Peltafen.Compliance.Data.InfoServices.TextColumnFilter)x.Columns.Where(column => column.Name == "Type").First().Filter).Value == type).ToList();
                }

                foreach (ISegmentedInfoService info in segmentedServices)
                {
                    // Each service can hide only its own sets through ShowDataSet; sets from other
                    // services pass through, and the filters are applied one service after
                    // another.
                    dataSets = dataSets.Where(x => x.Service != info.Name || info.ShowDataSet(new ShowDataSetInput(infoKind, x.Name, tenantId))).ToList();
                }
            }

            // Every info kind, not only Company, gets one "Function" set per registered concept
            // function.
            var functions = RiskMatrixConceptFunctionManager.GetFunctions();

            foreach (var function in functions)
            {
                var options = function.GetIgrMapOptions(tenantId);

                // Keeps only options whose InfoKinds include this kind. For function "F" with
                // option "O", the column is named "F.O.IgrMap" and displayed as the function's
                // display name, a space, and the option's display name. A function with no
                // matching option still adds a set with zero columns.
                Peltafen.Compliance.Data.InfoServices.DataSetColumn[] dataSetColumns = options.Where(x => x.InfoKinds.Contains(infoKind)).Select(x => new Peltafen.Compliance.Data.InfoServices.DataSetColumn(
                    function.FunctionName + "." + x.Name + ".IgrMap",
                    function.DisplayName + " " + x.DisplayName,
                    ColumnType.String
                )).ToArray();

                // With a type, the function set carries a SelectColumnFilter on "Type" so it is
                // tied to the same Customer or Supplier selection.
                if (type != null)
                {
                    dataSets.Add(new DataSet("Function", dataSetColumns) { Filter = new SelectColumnFilter("Type", type), });
                } else
                {
                    dataSets.Add(new DataSet("Function", dataSetColumns));
                }
            }

            // ExtendDataSet replaces each set's Columns on the same objects, so the array returned
            // below already holds the extended columns.
            var results = dataSets.ToArray();

            foreach (var dataSet in results)
            {
                this.ExtendDataSet(dataSet, infoKind);
            }

            return results;
        }

        /// <summary>
        /// Ensures every data set has a key column and the name columns its info kind needs. It
        /// edits a copy of the columns and assigns the result back at the end. Existing columns
        /// keep their order, a generated key goes first and name columns are appended. Duplicates
        /// are detected by column name only.
        /// </summary>
        void ExtendDataSet(DataSet dataSet, string infoKind)
        {
            var old = dataSet.Columns.ToList();

            // Example: columns [A,B] with no key become [Id,A,B] for an unknown kind, and
            // [Id,A,B,FirstName,LastName] for Person.
            if (!old.Exists((column) => column.Key))
            {
                old.Insert(0, new Peltafen.Compliance.Data.InfoServices.DataSetColumn("Id", "Clave", ColumnType.String) { Key = true });
            }

            // For Country, every set except the one named by that literal gets a "Name" column.
            if (infoKind == "Country")
            {
                if (dataSet.Name != "Evaluación de países")
                {
                    if (!old.Exists((column) => column.Name == "Name"))
                    {
                        old.Add(new Peltafen.Compliance.Data.InfoServices.DataSetColumn("Name", "Nombre", ColumnType.String));
                    }
                }
            } 
            else if (infoKind == "Person")
            {
                if (!old.Exists((column) => column.Name == "FirstName"))
                {
                    old.Add(new Peltafen.Compliance.Data.InfoServices.DataSetColumn("FirstName", "Nombres", ColumnType.String));
                }

                if (!old.Exists((column) => column.Name == "LastName"))
                {
                    old.Add(new Peltafen.Compliance.Data.InfoServices.DataSetColumn("LastName", "Apellidos", ColumnType.String));
                }
            } 
            else if (infoKind == "Company")
            {
                if (!old.Exists((column) => column.Name == "Name"))
                {
                    old.Add(new Peltafen.Compliance.Data.InfoServices.DataSetColumn("Name", "Nombre Comercial", ColumnType.String));
                }

                if (!old.Exists((column) => column.Name == "LegalName"))
                {
                    old.Add(new Peltafen.Compliance.Data.InfoServices.DataSetColumn("LegalName", "Razon Social", ColumnType.String));
                }
            }

            dataSet.Columns = old.ToArray();
        }

        [HttpGet]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public Task<FunctionIgrMapOptionDescriptor[]> GetFunctionIgrMapOptions(string functionName)
        {
            foreach(IRiskMatrixConceptFunction riskMatrixConceptFunction in RiskMatrixConceptFunctionManager.GetFunctions())
            {
                if(riskMatrixConceptFunction.FunctionName == functionName)
                {
                    return Task.FromResult(riskMatrixConceptFunction.GetIgrMapOptions(AbpSession.TenantId));
                }
            }

            return Task.FromResult(new FunctionIgrMapOptionDescriptor[0]);
        }

        [HttpGet]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task<MatrixConfigurationEditDto> GetMatrixForEdit(EntityDto<long> input)
        {
            var context = await this._dbContextProvider.GetDbContextAsync();

            List<MatrixConceptFunctionDto> functions = new List<MatrixConceptFunctionDto>();

            IRiskMatrixConceptFunction[] allFunctions = RiskMatrixConceptFunctionManager.GetFunctions();

            // Reads the concept function rows whose ConceptId equals the requested matrix id,
            // without tracking. A row whose Name matches no registered function is dropped, and a
            // row is added once per matching registered function.
            foreach (RiskMatrixConceptFunction concept in context.RiskMatrixConceptFunctions.AsNoTracking().Where(function => function.ConceptId == input.Id))
            {
                foreach(IRiskMatrixConceptFunction riskMatrixConceptFunction in allFunctions)
                {
                    if(riskMatrixConceptFunction.FunctionName == concept.Name)
                    {
                        // Parameters are re-serialized to JSON text with System.Text.Json so the
                        // edit DTO carries them as a string.
                        functions.Add(new MatrixConceptFunctionDto {Function = concept.Name, Parameters = JsonSerializer.Serialize(concept.Parameters)});
                    }
                }
            }

            // FirstOrDefaultAsync returns null for an unknown id instead of throwing.
            var targetConfiguration = await this._matrixConfigurationRepository.FirstOrDefaultAsync(input.Id);

            var result = ObjectMapper.Map<MatrixConfigurationEditDto>(targetConfiguration);

            result.Functions = functions.ToArray();

            // Rebuilds the catalog for the matrix's own target and tenant, not the caller's, and
            // returns only the set names to the editor.
            var dataSets = await GetDataSets(new RiskMatrixDataSetRequestInput(targetConfiguration.TargetEntity, targetConfiguration.TenantId));

            result.DataSets = dataSets.Select(x => x.Name).ToArray();

            return result;
        }

        [HttpPost]
        [AbpAuthorize]
        public async Task<FullPagedResultDto<MatrixConfigurationDto>> GetMatrixForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            var query = this._matrixConfigurationRepository.GetAll().Where((matrixConfiguration) => matrixConfiguration.TenantId == tenantId);

            // With ShowDeletedItems, the soft-delete filter is disabled on the current unit of
            // work and only deleted rows are returned; otherwise only live rows are returned. One
            // page never mixes the two.
            if (input.ShowDeletedItems == true)
            {
                CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete);
                query = query.Where((matrixConfiguration) => matrixConfiguration.IsDeleted == true);
            }
            else
            {
                query = query.Where((matrixConfiguration) => matrixConfiguration.IsDeleted == false);
            }

            // A blank Name skips the substring filter.
            query = query.WhereIf(!string.IsNullOrWhiteSpace(input.Name), (matrixConfiguration) => matrixConfiguration.Name.Contains(input.Name));

            // The total is counted before sorting and paging, so it covers every match and not
            // just the returned page.
            var totalCount = await query.CountAsync();

            // The sort string is parsed by System.Linq.Dynamic.Core and defaults to "Name"; PageBy
            // then applies skip and take from the input.
            List<MatrixConfiguration> matrixConfigurations = await query.AsNoTracking().OrderBy(string.IsNullOrWhiteSpace(input.Sorting) ? "Name" : input.Sorting).PageBy(input).ToListAsync();

            return new FullPagedResultDto<MatrixConfigurationDto>(
                totalCount,
                matrixConfigurations.Select(config => ObjectMapper.Map<MatrixConfigurationDto>(config)).ToList()
            );
        }

        [HttpGet]
        [AbpAuthorize]
        public async Task<MatrixConfigurationDto[]> GetMatrixForSelect(string target)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // Returns every live matrix of the session tenant whose TargetEntity equals the given
            // string, without paging or ordering.
            var query = this._matrixConfigurationRepository.GetAll().Where((matrixConfiguration) => !matrixConfiguration.IsDeleted && matrixConfiguration.TargetEntity == target).Where((matrixConfiguration) => matrixConfiguration.TenantId == tenantId);

            return (await query.AsNoTracking().ToArrayAsync()).Select(config => ObjectMapper.Map<MatrixConfigurationDto>(config)).ToArray();
        }

        [HttpPost]
        [AbpAuthorize]
        public async Task<NameValue[]> GetParameterOptions(GetParameterOptionsInput input)
        {
            var context = await this._dbContextProvider.GetDbContextAsync();

            IRiskMatrixConceptFunction[] functions = RiskMatrixConceptFunctionManager.GetFunctions();

            // Only the first function with that name is asked. The requested parameter and its key
            // are passed as the single known value, and an unknown function yields an empty array.
            foreach (IRiskMatrixConceptFunction function in functions.Where(function => function.FunctionName == input.FunctionName))
            {
                return function.GetParameterOptions(AbpSession.TenantId, context, input.ParameterName, new[] { new NameValue(input.ParameterName, input.Key) });
            }

            return new NameValue[0];
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task RecoverMatrix(EntityDto<long> input)
        {
            // Restoring needs its own unit of work whose scope runs with a null tenant id and with
            // the soft-delete filter off, so that GetAsync can find a row that is already marked
            // deleted.
            using (var unitOfWork = this.UnitOfWorkManager.Begin())
            {
                using (this.UnitOfWorkManager.Current.SetTenantId(null))
                using (this.UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.SoftDelete))
                {
                    var config = await this._matrixConfigurationRepository.GetAsync(input.Id);

                    // Undoing the soft delete means clearing all three deletion fields together,
                    // so the row no longer reads as deleted.
                    config.IsDeleted = false;
                    config.DeleterUserId = null;
                    config.DeletionTime = null;

                    await this._matrixConfigurationRepository.UpdateAsync(config);
                }

                // The changes are completed after the tenant and filter scopes are disposed,
                // committing the restored row.
                await unitOfWork.CompleteAsync();
            }
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task CreateOrUpdateRiskAssessmentBatchConfig(RiskAssessmentBatchConfigEditInput input)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // Id 0 marks a new batch configuration; any other Id updates the existing row.
            if (input.Id == 0)
            {
                await this.createRiskAssessmentBatchConfig(tenantId, input);
            }
            else
            {
                await this.updateRiskAssessmentBatchConfig(tenantId, input);
            }
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task DeleteRiskAssessmentBatchConfig(EntityDto<long> input)
        {
            var config = await this._riskAssessmentBatchConfigRepository.GetAsync(input.Id);

            await this._riskAssessmentBatchConfigRepository.DeleteAsync(config);
        }

        [HttpGet]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task<RiskAssessmentBatchConfigEditDto> GetRiskAssessmentBatchConfigForEdit(EntityDto<long> input)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // GetAsync throws for an unknown id before any segment or matrix lookup runs.
            var result = this.ObjectMapper.Map<RiskAssessmentBatchConfigEditDto>(await this._riskAssessmentBatchConfigRepository.GetAsync(input.Id));

            // Loads every segment of the tenant; they are narrowed by name below.
            var segments = await this.LocalizationManager.GetSegmentsAsync(new SearchCriteria(QueryType.All, tenantId));

            // Loads the live matrices of this tenant that share the batch configuration's target
            // entity.
            var matrixes = await this._matrixConfigurationRepository.GetAll().Where(x => x.TargetEntity == result.TargetEntity && x.TenantId == tenantId && !x.IsDeleted).ToArrayAsync();

            string[] segmentNames = new string[] { result.SegmentName };

            // A wildcard segment name expands to every distinct segment used by those matrices.
            // For example, M1 [S1,S2] and M2 [S2,S3] give [S1,S2,S3].
            if (IsSegmentWildcard(result.SegmentName))
            {
                segmentNames = matrixes.SelectMany(x => x.Segments).Distinct().ToArray();
            }

            // Segment names with no matching tenant segment are silently skipped; each kept
            // segment brings its filters along.
            result.Segments = segments.Where(x => segmentNames.Contains(x.Name))
                .Select(x => new RiskAssessmentBatchConfigSegmentDto{
                    Name = x.Name,
                    Filter = x.Filters,
                })
                .ToArray();

            // Keeps matrices that use at least one chosen segment, each listing only those
            // segments. With SegmentName "S2", this gives M1 [S2] and M2 [S2].
            result.Matrixes = matrixes.Where(x => x.Segments.Any(name => segmentNames.Contains(name))).Select(x => new RiskAssessmentBatchConfigAssessmentDto {
                Id = x.Id,
                Name = x.Name,
                Segments = x.Segments.Where(name => segmentNames.Contains(name)).ToArray(),
            }).ToArray();

            return result;
        }

        [HttpPost]
        [AbpAuthorize]
        public async Task<FullPagedResultDto<RiskAssessmentBatchConfigDto>> GetRiskAssessmentBatchConfigForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            var query = this._riskAssessmentBatchConfigRepository.GetAll().Where((batchConfig) => batchConfig.TenantId == tenantId);

            if (input.ShowDeletedItems == true)
            {
                CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete);
                query = query.Where((batchConfig) => batchConfig.IsDeleted == true);
            }
            else
            {
                query = query.Where((batchConfig) => batchConfig.IsDeleted == false);
            }

            query = query.WhereIf(!string.IsNullOrWhiteSpace(input.Name), (batchConfig) => batchConfig.Name.Contains(input.Name));

            var totalCount = await query.CountAsync();

            List<RiskAssessmentBatchConfig> batchConfigs = await query.AsNoTracking().OrderBy(string.IsNullOrWhiteSpace(input.Sorting) ? "Name" : input.Sorting).PageBy(input).ToListAsync();

            return new FullPagedResultDto<RiskAssessmentBatchConfigDto>(
                totalCount,
                batchConfigs.Select(config => ObjectMapper.Map<RiskAssessmentBatchConfigDto>(config)).ToList()
            );
        }

        [HttpPost]
        public async Task LaunchRiskAssessmentJob(
            EntityDto<long> input
            )
        {
            var context = await this._dbContextProvider.GetDbContextAsync();

            // Any unfinished job visible to this context blocks the launch, and the method returns
            // without signaling it, so at most one batch runs at a time.
            if (context.RiskAssessmentBatchJobs.Any((job) => !job.Finished))
            {
                return;
            }

            using (var unitOfWork = this.UnitOfWorkManager.Begin())
            {
                // FirstOrDefaultAsync returns null for an unknown id.
                var batchConfig = await this._riskAssessmentBatchConfigRepository.FirstOrDefaultAsync(input.Id);

                using (var unitOfWork2 = this.UnitOfWorkManager.Begin())
                {
                    // Stamps the launch with local server time (DateTime.Now, not UTC) before the
                    // job starts, saving it in a scope with a null tenant id.
                    batchConfig.LastExecutionTime = DateTime.Now;

                    using (this.UnitOfWorkManager.Current.SetTenantId(null))
                    {
                        await this._riskAssessmentBatchConfigRepository.UpdateAsync(batchConfig);
                    }

                    await unitOfWork2.CompleteAsync();
                }

                // The id returned by LaunchJob selects the job row. SingleAsync throws unless
                // exactly one job row has that id.
                var job = await context.RiskAssessmentBatchJobs
                    .SingleAsync(job => job.Id == this._jobLauncher.LaunchJob(new JobRequest(batchConfig) {  }));

                // Records the agent on the tracked job row, which SaveChangesAsync then persists
                // on this same context.
                job.Agent = this._jobLauncher.GetJobAgent();

                await context.SaveChangesAsync();

                await unitOfWork.CompleteAsync();
            }
        }

        [HttpPost]
        [AbpAuthorize("RiskMatrixModule.Manage")]
        public async Task RecoverRiskAssessmentBatchConfig(EntityDto<long> input)
        {
            // Mirrors RecoverMatrix: the soft-delete filter is off so the deleted batch
            // configuration can be found and its deletion fields cleared.
            using (var unitOfWork = this.UnitOfWorkManager.Begin())
            {
                using (this.UnitOfWorkManager.Current.SetTenantId(null))
                using (this.UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.SoftDelete))
                {
                    var config = await this._riskAssessmentBatchConfigRepository.GetAsync(input.Id);

                    config.IsDeleted = false;
                    config.DeleterUserId = null;
                    config.DeletionTime = null;

                    await this._riskAssessmentBatchConfigRepository.UpdateAsync(config);
                }

                await unitOfWork.CompleteAsync();
            }
        }

        [HttpGet]
        [AbpAuthorize("RiskMatrixModule")]
        public async Task<RiskAssessmentDetailsDto> GetRiskAssessmentDetailsForCustomer(long customerId)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // GetAsync throws for an unknown customer before any assessment lookup.
            var customer = await this._customerRepository.GetAsync(customerId);

            // Ids of the matrices this customer has already been assessed with in this tenant.
            var matrixIds = await this._riskAssessmentRepository.GetAll()
                .Where(x => x.TenantId == tenantId && x.CustomerId == customer.Id)
                .Select(x => x.MatrixConfigurationId)
                .ToListAsync();

            var result = this.ObjectMapper.Map<RiskAssessmentDetailsDto>(customer);

            result.TargetEntity = "Customer";

            // Offers only Customer matrices that are not Draft, not deleted and not yet used for
            // this customer. For example, matrices 1, 2 and 3 with 3 in Draft and 1 already
            // assessed give [2].
            result.Matrixes = (await this._matrixConfigurationRepository.GetAll().Where(x => x.TenantId == tenantId && x.TargetEntity == result.TargetEntity)
                .Where(x => !x.Status.HasFlag(MatrixConfigurationStatus.Draft))
                .Where(x => !x.IsDeleted)
                .Where(x => !matrixIds.Contains(x.Id))
                .ToListAsync())
                .Select(config => ObjectMapper.Map<MatrixConfigurationDto>(config))
                .ToList();

            return result;
        }

        [HttpGet]
        [AbpAuthorize("RiskMatrixModule")]
        public async Task<RiskAssessmentDetailsDto> GetRiskAssessmentDetailsForSupplier(long supplierId)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // Same rules as the customer variant, but keyed by SupplierId and limited to Supplier
            // matrices.
            var supplier = await this._supplierRepository.GetAsync(supplierId);

            var matrixIds = await this._riskAssessmentRepository.GetAll()
                .Where(x => x.TenantId == tenantId && x.SupplierId == supplier.Id)
                .Select(x => x.MatrixConfigurationId)
                .ToListAsync();

            var result = this.ObjectMapper.Map<RiskAssessmentDetailsDto>(supplier);

            result.TargetEntity = "Supplier";

            result.Matrixes = (await this._matrixConfigurationRepository.GetAll().Where(x => x.TenantId == tenantId && x.TargetEntity == result.TargetEntity)
                .Where(x => !x.Status.HasFlag(MatrixConfigurationStatus.Draft))
                .Where(x => !x.IsDeleted)
                .Where(x => !matrixIds.Contains(x.Id))
                .ToListAsync())
                .Select(config => ObjectMapper.Map<MatrixConfigurationDto>(config)).ToList();

            return result;
        }
        
        [HttpPost]
        [AbpAuthorize("RiskMatrixModule")]
        public async Task<LoadAssessmensOutput> LoadAssessments(LoadAssessmentsInput input)
        {
            // The delegate runs synchronously inside a unit of work; nothing in it is awaited.
            return this.UnitOfWorkManager.WithUnitOfWork(() =>
            {
                int tenantId = (int)this.AbpSession.TenantId;

                List<RiskAssessmentDto> result = new List<RiskAssessmentDto>();

                // The matrix is loaded once and shared by every id; an unknown MatrixId gives
                // null.
                var matrix = this._matrixConfigurationRepository.FirstOrDefault(input.MatrixId);

                foreach (long id in input.Ids)
                {
                    // Finds a stored assessment for this tenant, matrix and id, where the id
                    // column is chosen by the target. For example, Supplier with id 7 matches
                    // SupplierId 7.
                    var assessment = this._riskAssessmentRepository.FirstOrDefault((x) => x.TenantId == tenantId && x.MatrixConfigurationId == input.MatrixId && ((input.MatrixTargetEntity == MatrixTargetEntity.Person && x.PersonId == id) || (input.MatrixTargetEntity == MatrixTargetEntity.Customer && x.CustomerId == id) || (input.MatrixTargetEntity == MatrixTargetEntity.Supplier && x.SupplierId == id)));

                    // A stored assessment is returned as it is, without recomputation.
                    if (assessment != null)
                    {
                        var element = this.ObjectMapper.Map<RiskAssessmentDto>(assessment);

                        result.Add(element);
                    }
                    else
                    {
                        // Collects the services behind the peers of those matrix columns that are
                        // also source columns, meaning the services that back the calculated
                        // columns.
                        List<string> serviceNames = matrix.DataSetColumns.Where(x => matrix.SourceDataSetColumns.Contains(x.Name))
                            .Where(x => x.Peer != null)
                            .Select(x => x.Peer.Service)
                            .ToList();

                        var segmentedServices = LocalizationManager.GetServices();

                        foreach (ISegmentedInfoService info in segmentedServices)
                        {
                            // Each such service is notified for this target and id before
                            // computing, so its data is prepared first; the non-short-circuit &
                            // evaluates both operands.
                            if (info.Name != null & serviceNames.Contains(info.Name))
                            {
                                info.OnLoadAssessment(input.MatrixTargetEntity, tenantId, id);
                            }
                        }

                        // Computes from a new, empty RiskAssessment. Results follow the order of
                        // input.Ids, one entry per id.
                        result.Add(this.ObjectMapper.Map<RiskAssessmentDto>(input.Compute(id, matrix, new RiskAssessment())));
                    }
                }

                return new LoadAssessmensOutput() {
                    Assessments = result.ToArray(),
                };
            }
            );
        }

        [HttpGet]
        public async Task<RiskAssessmentDto[]> LoadPrevAssessments(long riskAssessmentId)
        {
            int tenantId = (int)this.AbpSession.TenantId;

            // Finds the "Target" concept of the given assessment within the session tenant.
            var target = this._riskAssessmentConceptRepository.FirstOrDefault(x => x.RiskAssessmentId == riskAssessmentId && x.Name == "Target" && x.RiskAssessment.TenantId == tenantId);

            // Collects every other assessment in the tenant that has a concept with the same
            // VariableId and a ComputationResult. An assessment with several such concepts appears
            // once per concept. LoadAssessment completes synchronously, so WhenAll only gathers
            // finished results.
            return (await Task.WhenAll(
                this._riskAssessmentConceptRepository.GetAllList(x => x.VariableId == target.VariableId && x.RiskAssessment.TenantId == tenantId)
                .Where(x => x.RiskAssessment != null && x.RiskAssessmentId != riskAssessmentId && x.RiskAssessment.ComputationResult != null && x.RiskAssessment != null).ToArray().Select((concept) => this.LoadAssessment(concept.RiskAssessmentId, tenantId: tenantId)).ToArray())).ToArray();
        }

        /// <summary>
        /// Rebuilds an assessment DTO from the stored row, its concepts and its matrix's parsed
        /// concept definitions, adding value descriptors, short names and operational decisions.
        /// </summary>
        Task<RiskAssessmentDto> LoadAssessment(long id, int? tenantId)
        {
            return this.UnitOfWorkManager.WithUnitOfWork(() =>
            {
                // The tenant id is set explicitly because callers pass it instead of relying on
                // the session.
                using (this.UnitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    var assessment = this._riskAssessmentRepository.FirstOrDefault(id);

                    var concepts = this._riskAssessmentConceptRepository.GetAllList(x => x.RiskAssessmentId == id);

                    var matrix = this._matrixConfigurationRepository.FirstOrDefault(assessment.MatrixConfigurationId);

                    // The matrix keeps its concepts serialized, and they are parsed on every load.
                    ConceptCollection conceptCollection = ConceptCollection.Parse(matrix.Concepts);

                    // Whether the matrix is a complement changes how the operational decision is
                    // computed below.
                    bool hasComplement = matrix.Status.HasFlag(MatrixConfigurationStatus.IsComplement);

                    var service = new ResultMappingService(conceptCollection);

                    RiskAssessmentDto result = this.ObjectMapper.Map<RiskAssessmentDto>(assessment);

                    foreach (var concept in concepts)
                    {
                        // Concepts whose VariableId has no result definition in the matrix are
                        // left out of the DTO.
                        var resultDefinition = conceptCollection.GetResult(result, concept.VariableId);

                        if(resultDefinition != null)
                        {
                            // When a value id exists, the matching column value's descriptor fills
                            // key, text and level on the concept before mapping, so the DTO
                            // carries them.
                            if (concept.ValueId != null)
                            {
                                var value = conceptCollection.GetDataSetColumnValue(x => x.Id == concept.ValueId).Descriptor;

                                concept.ValueKey = value.Key;
                                concept.ValueText = value.Name;
                                concept.ValueLevel = value.Level;
                            }

                            var element = this.ObjectMapper.Map<RiskAssessmentConceptDto>(concept);

                            element.ShortName = resultDefinition.ShortName;

                            // Person matrices key by PersonId (0 when null). Others key by
                            // CustomerId when it is non-zero, else by SupplierId. For example,
                            // CustomerId null and SupplierId 12 give GetOrganizationKey(12).
                            string key = matrix.TargetEntity == MatrixTargetEntity.Person ? RiskAssessment.GetPersonKey(assessment.PersonId ?? 0) : RiskAssessment.GetOrganizationKey((assessment.CustomerId ?? 0) != 0 ? assessment.CustomerId ?? 0 : assessment.SupplierId ?? 0);

                            // The element is added before OperationalDecision is set; it is the
                            // same object, so the later assignment still shows in the result.
                            result.Concepts.Add(element);

                            // Only classification results get an operational decision.
                            if (resultDefinition.Classification)
                            {
                                element.OperationalDecision = service.GetOperationalDecision(key, concept, conceptCollection, hasComplement: hasComplement);
                            }
                        }
                    }

                    // Returns the finished DTO as a completed task, since no asynchronous work was
                    // done.
                    return Task.FromResult(result);
                }
            });
        }
    }
}
