/*
 * Serves tenant-scoped import configurations for data repositories in two kinds: plain-text
 * imports, kept as serialized JSON on ImportConfiguration and scheduled through
 * ImportServiceJobLauncher, and API imports, kept as fields on ImportConfigurationApi. The
 * create-or-update methods resolve each column's option list, record option pairs in the shared
 * RepositoryColumnOptionsMappings table, prune stored columns the repository no longer has, and
 * merge input changes into the stored mappings by column Index. The read methods rebuild edit DTOs
 * by grouping stored pairs by input value and export them as a cached PDF or JSON file. Column
 * options come from walking a repository and its lookup repositories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Data.Repos;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

using Abp.Application.Services.Dto;
using Abp.Extensions;
using Abp.Json;
using Abp.UI;


namespace Peltafen.Compliance.Data.Capture
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    [AbpAuthorize("Data", "Data.Capture", RequireAllPermissions = true)]
    public partial class DataCaptureApplicationService : ComplianceAppServiceBase, IDataCaptureApplicationService
    {
        /// <summary>
        /// Keeps the temp-file cache and the three entity repositories that the configuration,
        /// option and export methods read and write.
        /// </summary>
        public DataCaptureApplicationService(
            IWebHostEnvironment hostingEnvironment,
            IHttpContextAccessor contextAccessor,
            ITempFileCacheManager tempFileCacheManager,
            IRepository<ImportConfiguration, long> importConfigurationRepository,
            IRepository<ImportConfigurationApi, long> importConfigurationApiRepository,
            IRepository<RepositoryColumnOptionsMappings, long> columnOptionsMappingsRepository)
        {
            TempFileCacheManager = tempFileCacheManager;
            ImportConfigurationRepository = importConfigurationRepository;
            ImportConfigurationApiRepository = importConfigurationApiRepository;
            RepositoryColumnOptionsMappings = columnOptionsMappingsRepository;
        }

        /// <summary>
        /// Creates or updates the tenant's plain-text configuration for input.RepositoryName and
        /// returns the same input object, whose column mappings now carry the HasOptions and
        /// OptionMappings values recomputed below. An update touches only columns whose Index
        /// already exists in the stored configuration, so this path never adds a column to an
        /// existing configuration.
        /// </summary>
        [AbpAuthorize("Data.Capture.Import")]
        [HttpPost]
        public async Task<PlainTextImportConfigurationEditInput> CreateOrUpdatePlainTextImportConfiguration(PlainTextImportConfigurationEditInput input)
        {
            // TenantId.Value throws when the session has no tenant; the class is limited to the
            // tenant side, so a tenant is expected here.
            var tenantId = AbpSession.TenantId.Value;

            // Rewrites one input column mapping from its option list and stores the option pairs;
            // it has to run before the mapping is copied into a stored model, because that copy
            // reads HasOptions and OptionMappings.
            async Task SetColumnOptions(PlainTextColumnMapping mapping, OptionMapping[] options)
            {
                // An option counts only if it has a mapped value or a default input value, and a
                // null list gives false. Example: [{Default 'Yes', Mapped '1'}, {Default '',
                // Mapped ''}] gives HasOptions true. When this is false, OptionMappings keeps
                // whatever the input carried.
                mapping.HasOptions = options?.Any(om =>
                    !string.IsNullOrEmpty(om.MappedValue) ||
                    !string.IsNullOrEmpty(om.DefaultInputValue)) ?? false;

                if (mapping.HasOptions)
                {
                    // Each counted option becomes one pair from its DefaultInputValue to its
                    // MappedValue; its extra InputValues go only to the option table below, not
                    // into this list. The example above yields [Yes→1].
                    mapping.OptionMappings = options?
                        .Where(om => !string.IsNullOrEmpty(om.MappedValue) ||
                                     !string.IsNullOrEmpty(om.DefaultInputValue))
                        .Select(om => new OptionInputPair
                        {
                            InputValue = om.DefaultInputValue,
                            OutputValue = om.MappedValue,
                        }).ToArray();

                    // Inserts a row for this tenant, repository, column, input and output only
                    // when an identical row is absent, so saving the same configuration twice adds
                    // nothing. Existing rows are never changed here, so a second output for the
                    // same input adds a second row beside the first.
                    async Task SetOptionRecord(OptionMapping om, string inputValue)
                    {
                        var opt = await RepositoryColumnOptionsMappings
                            .FirstOrDefaultAsync(x => x.TenantId == tenantId &&
                                                      x.RepositoryName == input.RepositoryName &&
                                                      x.ColumnName == mapping.ColumnName &&
                                                      x.InputValue == inputValue &&
                                                      x.OutputValue == om.MappedValue);

                        if (opt == null)
                        {
                            opt = new RepositoryColumnOptionsMappings
                            {
                                TenantId = tenantId,
                                RepositoryName = input.RepositoryName,
                                ColumnName = mapping.ColumnName,
                                InputValue = inputValue,
                                OutputValue = om.MappedValue,
                            };

                            opt.Id = await RepositoryColumnOptionsMappings.InsertAndGetIdAsync(opt);
                        }
                    }

                    // options cannot be null here, since a null list left HasOptions false.
                    // Options without a DefaultInputValue are skipped even if they have a
                    // MappedValue; otherwise the default and every non-empty extra input get a row
                    // each. Example: Default 'Yes', InputValues ['Y', ''], Mapped '1' stores Yes→1
                    // and Y→1.
                    foreach (var om in options)
                    {
                        if (string.IsNullOrEmpty(om.DefaultInputValue))
                            continue;

                        await SetOptionRecord(om, om.DefaultInputValue);

                        if (om.InputValues != null)
                        {
                            foreach (var inputValue in om.InputValues)
                            {
                                if (string.IsNullOrEmpty(inputValue))
                                    continue;

                                await SetOptionRecord(om, inputValue);
                            }
                        }
                    }
                }
            }

            // Matches on tenant and repository name only, taking the first row of any import type;
            // the type is checked before updating.
            var importConfig = await ImportConfigurationRepository.FirstOrDefaultAsync(x =>
                x.TenantId == AbpSession.TenantId.Value && x.RepositoryName == input.RepositoryName);

            // The repository definition supplies the current column list used for pruning on
            // update.
            var repo = await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == input.RepositoryName);
            var Deserializer = new ImportConfigurationDeserializer(repo);

            if (importConfig == null)
            {
                Logger.Info($"Could not find any ImportConfiguration for {input.RepositoryName}. Creating new record.");

                // Each column takes the options listed under its own ColumnName; a column with no
                // entry gets null options and so HasOptions false.
                foreach (var mapping in input.ColumnMappings)
                    await SetColumnOptions(mapping, input.ColumnNameOptions.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.OptionMappings);

                // The new record stores the whole model as JSON: HasHeader becomes IgnoreHeader,
                // HeaderRow is fixed at 0 and Delimiter keeps only the first character of the
                // input string, so ';,' gives ';' and an empty string throws
                // IndexOutOfRangeException.
                importConfig = new ImportConfiguration
                {
                    TenantId = tenantId,
                    RepositoryName = input.RepositoryName,
                    ImportType = ImportType.PlainText,
                    IsRecurrent = input.IsRecurrent,
                    Configuration = JsonSerializer.Serialize(new ImportConfigurationModel
                    {
                        Repository = input.RepositoryName,
                        IgnoreHeader = input.HasHeader,
                        ImportType = ImportType.PlainText,
                        ImportOptions = new ImportOptions
                        {
                            HeaderRow = 0,
                            NumHeaderRows = input.NumHeaderRows,
                            NumDataRows = input.NumDataRows,
                            Delimiter = input.Delimiter[0],
                            FileFormat = input.FileFormat,
                        },
                        Columns = input.ColumnMappings.Select(cm => new PlainTextColumnModel
                        {
                            ColumnName = cm.ColumnName,
                            Index = cm.Index,
                            StartIndex = cm.StartIndex,
                            Length = cm.Length,
                            DefaultValue = cm.DefaultValue,
                            HasOptions = cm.HasOptions,
                            OptionMappings = cm.OptionMappings
                                .Select(om => new OptionMappingModel
                                {
                                    OutputValue = om.OutputValue,
                                    InputValue = om.InputValue,
                                })
                                .ToList(),
                        }).ToList()
                    }),
                };

                // Inserting first gives the entity its Id, which the log line reports and which
                // the entity carries when handed to the scheduler; the job is scheduled under the
                // current user.
                importConfig.Id = await ImportConfigurationRepository.InsertAndGetIdAsync(importConfig);
                ImportServiceJobLauncher.ScheduleJob(tenantId, AbpSession.GetUserId(), importConfig);
                Logger.Info($"New ImportConfiguration inserted with ID {importConfig.Id}");
            }
            else
            {
                Logger.Info($"Found ImportConfiguration for {importConfig.RepositoryName} of type {importConfig.ImportType} with ID {importConfig.Id}");

                // A stored configuration of another import type falls through: nothing is
                // rewritten, rescheduled or saved, and the input is still returned.
                if (importConfig.ImportType == ImportType.PlainText)
                {
                    var model = Deserializer.Deserialize(importConfig.Configuration);

                    // STRIP OUT DEPRECATED COLUMNS ---------------------------
                    var repoCols = repo.AllColumns.Select(x => x.ColumnName).ToArray();
                    // A stored column whose name is absent from the repository's AllColumns is
                    // dropped. Example: stored columns A, B and Old against repository columns A,
                    // B and C give depCols [Old] and leave A and B.
                    var depCols = model.Columns
                        .Where(x => !repoCols.Contains(x.ColumnName))
                        .Select(x => x.ColumnName)
                        .ToArray();

                    if (depCols.Length > 0)
                    {
                        Logger.Info($"Cleaning up {depCols.Length} columns that no longer exist.");
                        model.Columns = model
                            .Columns
                            .Where(x => depCols.Contains(x.ColumnName) == false)
                            .ToList();
                    }

                    // Import options are replaced from the input as on creation, with HeaderRow
                    // reset to 0; IgnoreHeader keeps the value stored earlier.
                    model.ImportOptions.HeaderRow = 0;
                    model.ImportOptions.NumHeaderRows = input.NumHeaderRows;
                    model.ImportOptions.NumDataRows = input.NumDataRows;
                    model.ImportOptions.Delimiter = input.Delimiter[0];
                    model.ImportOptions.FileFormat = input.FileFormat;

                    foreach (var mapping in input.ColumnMappings)
                    {
                        // Input columns are paired with stored ones by Index, the first stored
                        // match winning, so a changed ColumnName renames the stored column; an
                        // input whose Index has no stored column, including one pruned above, is
                        // ignored and stores no option rows.
                        var m = model.Columns.FirstOrDefault(x => x.Index == mapping.Index);

                        if (m != null)
                        {
                            await SetColumnOptions(mapping, input.ColumnNameOptions.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.OptionMappings);

                            m.ColumnName = mapping.ColumnName;
                            m.StartIndex = mapping.StartIndex;
                            m.Length = mapping.Length;
                            m.DefaultValue = mapping.DefaultValue;
                            m.HasOptions = mapping.HasOptions;
                            m.OptionMappings = mapping.OptionMappings
                                .Select(x => new OptionMappingModel
                                {
                                    InputValue = x.InputValue,
                                    OutputValue = x.OutputValue,
                                })
                                .ToList();
                        }
                    }

                    Logger.Info($"Updating existing ImportConfiguration with ID {importConfig.Id}");
                    // The model is written back as JSON onto the same entity before the job is
                    // rescheduled.
                    importConfig.Configuration = JsonSerializer.Serialize(model);
                    // Unscheduling, then setting IsRecurrent, then scheduling again means
                    // ScheduleJob receives the entity with the new IsRecurrent; UpdateAsync
                    // persists the entity after the scheduler has seen it.
                    ImportServiceJobLauncher.UnscheduleJob(tenantId, importConfig);
                    importConfig.IsRecurrent = input.IsRecurrent;
                    ImportServiceJobLauncher.ScheduleJob(tenantId, AbpSession.GetUserId(), importConfig);
                    await ImportConfigurationRepository.UpdateAsync(importConfig);
                }
            }

            return input;
        }

        /// <summary>
        /// Creates or updates an API import configuration found by tenant and Id rather than by
        /// repository name, so one repository can hold several. Unlike the plain-text path, no job
        /// is scheduled, and an update also deletes option rows for columns absent from the input.
        /// </summary>
        [AbpAuthorize("Data.Capture.Import")]
        [HttpPost]
        public async Task CreateOrUpdateApiImportConfiguration(ApiImportConfigurationEditInput input)
        {
            var tenantId = AbpSession.TenantId.Value;

            // Same rules as the plain-text SetColumnOptions above, applied to an API
            // ColumnMapping: options with a mapped or default value set HasOptions, become
            // input-to-output pairs, and have their default and extra input values stored once
            // each in the option table.
            async Task SetColumnOptions(ColumnMapping mapping, OptionMapping[] options)
            {
                mapping.HasOptions = options?.Any(om =>
                    !string.IsNullOrEmpty(om.MappedValue) ||
                    !string.IsNullOrEmpty(om.DefaultInputValue)) ?? false;

                if (mapping.HasOptions)
                {
                    mapping.OptionMappings = options?
                        .Where(om => !string.IsNullOrEmpty(om.MappedValue) ||
                                     !string.IsNullOrEmpty(om.DefaultInputValue))
                        .Select(om => new OptionInputPair
                        {
                            InputValue = om.DefaultInputValue,
                            OutputValue = om.MappedValue,
                        }).ToArray();

                    async Task SetOptionRecord(OptionMapping om, string inputValue)
                    {
                        var opt = await RepositoryColumnOptionsMappings
                            .FirstOrDefaultAsync(x => x.TenantId == tenantId &&
                                                      x.RepositoryName == input.RepositoryName &&
                                                      x.ColumnName == mapping.ColumnName &&
                                                      x.InputValue == inputValue &&
                                                      x.OutputValue == om.MappedValue);

                        if (opt == null)
                        {
                            opt = new RepositoryColumnOptionsMappings()
                            {
                                TenantId = tenantId,
                                RepositoryName = input.RepositoryName,
                                ColumnName = mapping.ColumnName,
                                InputValue = inputValue,
                                OutputValue = om.MappedValue,
                            };

                            opt.Id = await RepositoryColumnOptionsMappings.InsertAndGetIdAsync(opt);
                        }
                    }

                    foreach (var om in options)
                    {
                        if (string.IsNullOrEmpty(om.DefaultInputValue))
                            continue;

                        await SetOptionRecord(om, om.DefaultInputValue);

                        if (om.InputValues != null)
                        {
                            foreach (var inputValue in om.InputValues)
                            {
                                if (string.IsNullOrEmpty(inputValue))
                                    continue;

                                await SetOptionRecord(om, inputValue);
                            }
                        }
                    }
                }
            }

            // An Id that matches no row of this tenant takes the create path.
            var apiConfig = await ImportConfigurationApiRepository.FirstOrDefaultAsync(x => x.TenantId == tenantId && x.Id == input.Id);
            var repo = await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == input.RepositoryName);
            var Deserializer = new ImportConfigurationApiDeserializer(repo);

            if (apiConfig == null)
            {
                Logger.Info($"Could not find any ImportConfigurationApi for {input.RepositoryName}. Creating new record.");

                // Each API column takes the options listed under its ColumnName before the new
                // entity copies HasOptions and OptionMappings from it.
                foreach (var mapping in input.ColumnMappings)
                    await SetColumnOptions(mapping, input.ColumnNameOptions.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.OptionMappings);

                // ListType is fixed to Flat on creation, while an update copies it from the input;
                // RepositoryID comes from the repository definition looked up above.
                apiConfig = new ImportConfigurationApi()
                {
                    TenantId = tenantId,
                    RepositoryName = input.RepositoryName,
                    RepositoryID = repo.ID,
                    BaseUrl = input.ImportApiConfiguration.BaseUrl,
                    AuthenticationJson = input.ImportApiConfiguration.AuthenticationJson,
                    ContentType = input.ImportApiConfiguration.ContentType,
                    PagingPath = input.ImportApiConfiguration.PagingPath,
                    ListType = ApiImportListType.Flat,
                    ListPath = input.ImportApiConfiguration.ListPath,
                    FlattenDelimiter = input.ImportApiConfiguration.FlattenDelimiter,
                    ColumnMappings = input.ColumnMappings.Select(cm => new ColumnMappingModel
                    {
                        ColumnName = cm.ColumnName,
                        Path = cm.Path,
                        Index = cm.Index,
                        HasOptions = cm.HasOptions,
                        OptionMappings = cm.OptionMappings.Select(om => new OptionMappingModel
                        {
                            OutputValue = om.OutputValue,
                            InputValue = om.InputValue,
                        }).ToList()
                    }).ToList()
                };

                apiConfig.Id = await ImportConfigurationApiRepository.InsertAndGetIdAsync(apiConfig);
                Logger.Info($"New ImportConfigurationApi inserted with ID {apiConfig.Id}");
            }
            else
            {
                Logger.Info($"Found ImportConfigurationApi for {apiConfig.RepositoryName} with ID {apiConfig.Id}");
                // The entity is serialized and read back as ImportConfigurationApiModel, so the
                // edits below work on separate objects and reach apiConfig only when
                // ColumnMappings is rebuilt from the model further down.
                var model = Deserializer.Deserialize(apiConfig.ToJson());

                // STRIP OUT DEPRECATED COLUMNS ---------------------------
                var repoCols = repo.AllColumns.Select(x => x.ColumnName).ToArray();
                // Same pruning as the plain-text path: mappings whose ColumnName the repository's
                // AllColumns no longer lists are removed from the model.
                var depCols = model.ColumnMappings
                    .Where(x => !repoCols.Contains(x.ColumnName))
                    .Select(x => x.ColumnName)
                    .ToArray();

                if (depCols.Length > 0)
                {
                    Logger.Info($"Cleaning up {depCols.Length} columns that no longer exist.");
                    model.ColumnMappings = model
                        .ColumnMappings
                        .Where(x => depCols.Contains(x.ColumnName) == false)
                        .ToList();
                }

                foreach (var mapping in input.ColumnMappings)
                {
                    // Matched by Index as in the plain-text path, but only the option fields are
                    // updated; the stored ColumnName and Path stay as they were.
                    var m = model.ColumnMappings.FirstOrDefault(x => x.Index == mapping.Index);
                    if (m != null)
                    {
                        await SetColumnOptions(mapping, input.ColumnNameOptions.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.OptionMappings);
                        m.HasOptions = mapping.HasOptions;
                        m.OptionMappings = mapping.OptionMappings.Select(o => new OptionMappingModel
                        {
                            InputValue = o.InputValue,
                            OutputValue = o.OutputValue,
                        })
                        .ToList();
                    }
                }

                // find ALL mappings for this repo. If there are no columns for a given mapping, delete it.
                var allMappings = RepositoryColumnOptionsMappings
                    .GetAll()
                    .Where(x => x.TenantId == tenantId && x.RepositoryName == repo.RepositoryName)
                    .ToList();

                // Option rows are deleted by column name: every row of this tenant and repository
                // whose ColumnName has no entry in input.ColumnNameOptions goes. Example: rows for
                // Status and Type with only Status listed delete the Type rows, while Status rows
                // stay, even pairs no longer in its list.
                var invalidMappings = allMappings.Where(x => !input.ColumnNameOptions.Any(o => o.ColumnName == x.ColumnName))
                    .ToList();

                Logger.Info($"Found {invalidMappings.Count} invalid mappings.");
                foreach (var invalidMapping in invalidMappings)
                    await RepositoryColumnOptionsMappings.DeleteAsync(invalidMapping);

                // Connection settings are taken wholesale from the input, and ColumnMappings is
                // rebuilt from the pruned, updated model, which drops removed columns from the
                // entity before UpdateAsync saves it.
                apiConfig.ContentType = input.ImportApiConfiguration.ContentType;
                apiConfig.BaseUrl = input.ImportApiConfiguration.BaseUrl;
                apiConfig.AuthenticationJson = input.ImportApiConfiguration.AuthenticationJson;
                apiConfig.PagingPath = input.ImportApiConfiguration.PagingPath;
                apiConfig.ListType = input.ImportApiConfiguration.ListType;
                apiConfig.ListPath = input.ImportApiConfiguration.ListPath;
                apiConfig.FlattenDelimiter = input.ImportApiConfiguration.FlattenDelimiter;
                apiConfig.ColumnMappings = model.ColumnMappings.Select(mm => new ColumnMappingModel
                {
                    ColumnName = mm.ColumnName,
                    Path = mm.Path,
                    Index = mm.Index,
                    HasOptions = mm.HasOptions,
                    OptionMappings = mm.OptionMappings.Select(m => new OptionMappingModel
                    {
                        InputValue = m.InputValue,
                        OutputValue = m.OutputValue,
                    }).ToList()
                }).ToList();

                Logger.Info($"Updating existing ImportConfigurationApi with ID {apiConfig.Id}");
                await ImportConfigurationApiRepository.UpdateAsync(apiConfig);
            }
        }

        /// <summary>
        /// Returns one page of the tenant's API configurations, newest first, optionally filtered
        /// by a substring of the repository name, each with its repository definition attached.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<ImportConfigurationApiDto>> GetApiImportConfigurationForList(PagedSortedAndFilteredInputDto input)
        {
            Logger.Info($"GetApiImportConfigurationForList called. Skip count: {input.SkipCount}, Page size: {input.MaxResultCount}.");
            var tenantId = AbpSession.GetTenantId();

            var query = ImportConfigurationApiRepository.GetAll().Where(c => c.TenantId == tenantId);

            // filter (if applicable)
            if (!input.Filter.IsNullOrWhiteSpace())
                query = query.Where(c => c.RepositoryName.Contains(input.Filter));

            // The count is taken on the filtered query before paging, so it is the total across
            // pages. Example: 23 matches with SkipCount 20 and MaxResultCount 10 give count 23 and
            // 3 items; a count of 0 skips the page query and returns an empty list.
            var count = await AsyncQueryableExecuter.CountAsync(query);
            System.Collections.Generic.List<ImportConfigurationApiDto> resultList = new();

            if (count > 0)
            {
                query = query.OrderByDescending(c => c.CreationTime).Skip(input.SkipCount).Take(input.MaxResultCount);

                resultList = ObjectMapper.Map<List<ImportConfigurationApiDto>>(await AsyncQueryableExecuter.ToListAsync(query));
                // All repository definitions are loaded once and matched by name in memory; an
                // item whose repository name matches none keeps a null Repository.
                var importRepos = await Repositories.ToArrayAsync();
                Logger.Info($"Found {resultList.Count} ImportConfigurationApi records.");

                foreach (var item in resultList)
                    item.Repository = importRepos.FirstOrDefault(x => x.RepositoryName == item.RepositoryName);
            }

            Logger.Info($"Returning {resultList.Count} items.");
            return new PagedResultDto<ImportConfigurationApiDto>(count, resultList);
        }

        /// <summary>
        /// Rebuilds the editable option view of one API configuration; only Id, RepositoryName and
        /// ColumnNameOptions are filled, and the connection settings are left unset.
        /// </summary>
        [HttpGet]
        public async Task<ApiImportConfigurationEditDto> GetApiImportConfigurationForEdit(EntityDto<long> input)
        {
            var tenantId = AbpSession.TenantId.Value;
            var query = await ImportConfigurationApiRepository.FirstOrDefaultAsync(x => x.TenantId == tenantId && x.Id == input.Id);

            var Deserializer = new ImportConfigurationApiDeserializer(await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == query.RepositoryName));

            var model = Deserializer.Deserialize(query.ToJson());
            // Stored pairs are grouped by InputValue, each group keeping its first OutputValue as
            // MappedValue and its inputs, all equal to the key, as InputValues. Example: Yes→1,
            // Yes→2 and No→0 give {Yes, 1, [Yes, Yes]} and {No, 0, [No]}. A column with null
            // OptionMappings gets null.
            var result = new ApiImportConfigurationEditDto
            {
                Id = query.Id,
                RepositoryName = query.RepositoryName,
                ColumnNameOptions = model.ColumnMappings.Select(m => new RepositoryColumnOptions
                {
                    ColumnName = m.ColumnName,
                    OptionMappings = m.OptionMappings?
                                       .GroupBy(o => o.InputValue)
                                       .Select(g => new OptionMapping
                                       {
                                           DefaultInputValue = g.Key,
                                           MappedValue = g.First().OutputValue,
                                           InputValues = new List<string>(g.Select(o => o.InputValue).ToArray()),
                                       })
                                       .ToArray(),
                }).ToArray(),
            };

            return result;
        }

        /// <summary>
        /// Builds the mapping-requirements PDF for one API configuration: the same grouped option
        /// view as the edit method plus connection settings, combined with the repository's current
        /// column descriptions and options, then cached for download.
        /// </summary>
        [HttpGet]
        public async Task<FileDto> GetApiImportConfigurationDocFileDto(EntityDto<long> input)
        {
            var query = await ImportConfigurationApiRepository.FirstOrDefaultAsync(x => x.TenantId == AbpSession.TenantId.Value && x.Id == input.Id);
            var repo = await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == query.RepositoryName);

            var Deserializer = new ImportConfigurationApiDeserializer(repo);

            var model = Deserializer.Deserialize(query.ToJson());
            // Id, repository name, content type, list path, delimiter and paging path come from
            // the deserialized model, while the authentication JSON and base URL are read from the
            // entity itself.
            var result = new ApiImportConfigurationEditDto
            {
                Id = model.Id,
                RepositoryName = model.Repository,
                ImportApiConfiguration = new ImportApiConfiguration()
                {
                    AuthenticationJson = query.AuthenticationJson,
                    BaseUrl = query.BaseUrl,
                    ContentType = model.ContentType,
                    ListPath = model.ListPath,
                    FlattenDelimiter = model.FlattenDelimiter,
                    PagingPath = model.PagingPath,
                },
                ColumnNameOptions = model.ColumnMappings.Select(m => new RepositoryColumnOptions
                {
                    ColumnName = m.ColumnName,
                    OptionMappings = m.OptionMappings
                                       .GroupBy(o => o.InputValue)
                                       .Select(g => new OptionMapping
                                       {
                                           DefaultInputValue = g.Key,
                                           MappedValue = g.First().OutputValue,
                                           InputValues = new List<string>(g.Select(o => o.InputValue).ToArray()),
                                       })
                                       .ToArray(),
                }).ToArray(),
            };

            // A mapped column without current column options is listed without options, and a
            // current option without a stored pair of the same input value has no output value
            // until the configuration is saved again.
            var columns = await GetRepositoryColumnsOptions(result.RepositoryName);
            // Each document column keeps the stored Path and HasOptions; its option rows follow
            // the current repository options for that column name, each taking its output from the
            // stored pair with the same input value. Stored pairs whose input no current option
            // offers are not listed.
            var builderModel = new ImportConfigurationApiDocumentaionBuilderModel
            {
                ModelId = result.Id,
                Repository = result.RepositoryName,
                RepositoryFriendlyName = repo.FriendlyName,
                ImportApiConfiguration = result.ImportApiConfiguration,
                Columns = model.ColumnMappings.Select(mapping => new ImportConfigurationApiDocumentaionBuilderModel.ColumnModel
                {
                    ColumnName = mapping.ColumnName,
                    Path = mapping.Path,
                    HasOptions = mapping.HasOptions,
                    Description = columns.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.Description,
                    OptionMappings = (columns.FirstOrDefault(x => x.ColumnName == mapping.ColumnName)?.OptionMappings ?? new OptionMapping[0]).Select(cm => new ImportConfigurationApiDocumentaionBuilderModel.ColumnModel.OptionMappingModel
                    {
                        OutputValue = mapping.OptionMappings?.FirstOrDefault(x => x.InputValue == cm.DefaultInputValue)?.OutputValue,
                        InputValue = cm.DefaultInputValue,
                        Description = cm.Description
                    }).ToList()
                }).ToArray()
            };

            // The builder returns the PDF as bytes; the same bytes go into the FileDto and into
            // the temp-file cache under the DTO's FileToken.
            var file = new DocumentationBuilder().BuildDocumentation(builderModel);
            var fileDto = new FileDto($"{query.RepositoryName} - API Import Mapping Requirements", $"{query.RepositoryName} - API Import Mapping Requirements.pdf", FileDto.MimeTypes.ApplicationPdf, file);
            TempFileCacheManager.SetFile(fileDto.FileToken, file);
            return fileDto;
        }

        /// <summary>
        /// Exports the same DTO the PDF method builds, as UTF-8 JSON from System.Text.Json,
        /// including the stored authentication JSON and base URL, and caches the bytes under the
        /// returned DTO's FileToken.
        /// </summary>
        [HttpGet]
        public async Task<FileDto> GetApiImportConfigurationJsonFileDto(EntityDto<long> input)
        {
            var query = await ImportConfigurationApiRepository.FirstOrDefaultAsync(x => x.TenantId == AbpSession.TenantId.Value && x.Id == input.Id);
            var repo = await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == query.RepositoryName);

            var Deserializer = new ImportConfigurationApiDeserializer(repo);

            var model = Deserializer.Deserialize(query.ToJson());
            var result = new ApiImportConfigurationEditDto
            {
                Id = model.Id,
                RepositoryName = model.Repository,
                ImportApiConfiguration = new ImportApiConfiguration()
                {
                    AuthenticationJson = query.AuthenticationJson,
                    BaseUrl = query.BaseUrl,
                    ContentType = model.ContentType,
                    ListPath = model.ListPath,
                    FlattenDelimiter = model.FlattenDelimiter,
                    PagingPath = model.PagingPath,
                },
                ColumnNameOptions = model.ColumnMappings.Select(m => new RepositoryColumnOptions
                {
                    ColumnName = m.ColumnName,
                    OptionMappings = m.OptionMappings
                                       .GroupBy(o => o.InputValue)
                                       .Select(g => new OptionMapping
                                       {
                                           DefaultInputValue = g.Key,
                                           MappedValue = g.First().OutputValue,
                                           InputValues = new List<string>(g.Select(o => o.InputValue).ToArray()),
                                       })
                                       .ToArray(),
                }).ToArray(),
            };

            var file = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(result));
            var fileDto = new FileDto($"{query.RepositoryName} - API Import Mapping Requirements", $"{query.RepositoryName} - API Import Mapping Requirements.json", FileDto.MimeTypes.ApplicationJson, file);
            TempFileCacheManager.SetFile(fileDto.FileToken, file);
            return fileDto;
        }

        /// <summary>
        /// Unschedules the plain-text job with the loaded entity before deleting it; rows in the
        /// option table are left in place.
        /// </summary>
        [HttpPost]
        public async Task DeleteImportConfiguration(EntityDto<long> input)
        {
            var tenantId = AbpSession.TenantId.Value;
            var importConfig = await ImportConfigurationRepository.FirstOrDefaultAsync(x => x.TenantId == tenantId && x.Id == input.Id);
            ImportServiceJobLauncher.UnscheduleJob(tenantId, importConfig);
            await ImportConfigurationRepository.DeleteAsync(importConfig);
        }

        /// <summary>
        /// API configurations have no scheduled job in this class, so the row is only deleted, and
        /// its option rows stay.
        /// </summary>
        [HttpPost]
        public async Task DeleteImportConfigurationApi(EntityDto<long> input)
        {
            var tenantId = AbpSession.TenantId.Value;
            var importConfigApi = await ImportConfigurationApiRepository.FirstOrDefaultAsync(x => x.TenantId == tenantId && x.Id == input.Id);
            await ImportConfigurationApiRepository.DeleteAsync(importConfigApi);
        }

        /// <summary>
        /// Returns every plain-text configuration of the tenant for one repository as edit inputs.
        /// Id and IsRecurrent are copied from the entities by position after mapping, which relies
        /// on the mapped array keeping the order of importConfigs.
        /// </summary>
        [HttpGet]
        public async Task<PlainTextImportConfigurationEditInput[]> GetPlainTextImportConfigurations(string repositoryName)
        {
            var tenantId = AbpSession.TenantId.Value;
            var repo = await Repositories.FirstOrDefaultAsync(r => r.RepositoryName == repositoryName);

            var importConfigs = await ImportConfigurationRepository.GetAllListAsync(x => x.TenantId == tenantId && x.RepositoryName == repositoryName && x.ImportType == ImportType.PlainText);
            var deserial = new ImportConfigurationDeserializer(repo);
            var models = importConfigs.Select(x => deserial.Deserialize(x.Configuration));
            var configs = ObjectMapper.Map<PlainTextImportConfigurationEditInput[]>(models);
            for (var i = 0; i < configs.Length; i++)
            {
                configs[i].Id = importConfigs[i].Id;
                configs[i].IsRecurrent = importConfigs[i].IsRecurrent;
            }

            return configs;
        }

        /// <summary>
        /// Returns repository definitions with at least one column marked Required or Optional for
        /// import; when input lists names, only those are kept. A null input or an empty name list
        /// applies no name filter. Example: names ['R1'] return just R1, and only if it has an
        /// importable column.
        /// </summary>
        [HttpPost]
        public async Task<Data.Repository[]> GetRepositories(GetRepositoriesInput input)
        {
            var allRepos = await Repositories.ToArrayAsync();

            var filteredRepos = allRepos
                .Where(r => r.AllColumns
                            .Any(x => x.ImportRequirement is ImportRequirement.Required or ImportRequirement.Optional));

            if (input?.FilterRepositoryNames?.Length > 0)
                filteredRepos = filteredRepos.Where(x => input.FilterRepositoryNames.Contains(x.RepositoryName)).ToArray();

            return filteredRepos.ToArray();
        }

        /// <summary>
        /// Returns the stored rows for one column as flat OptionMapping entries, one per row,
        /// without grouping and with InputValues unset; a column with no rows gives an empty array.
        /// </summary>
        [HttpGet]
        public async Task<OptionMapping[]> GetRepositoryColumnOptionsMappings(string repositoryName, string columnName)
        {
            var tenantId = AbpSession.TenantId.Value;
            var result = await RepositoryColumnOptionsMappings.GetAllListAsync(x => x.TenantId == tenantId &&
                                                                                    x.RepositoryName == repositoryName &&
                                                                                    x.ColumnName == columnName);

            return result?.Select(g => new OptionMapping
                          {
                              MappedValue = g.OutputValue,
                              DefaultInputValue = g.InputValue
                          })
                          .ToArray();
        }

        /// <summary>
        /// Collects import option values per column for a repository and its lookup repositories,
        /// then merges entries sharing a column name into one option list.
        /// </summary>
        [HttpGet]
        public async Task<RepositoryColumnOptions[]> GetRepositoryColumnsOptions(string repositoryName)
        {
            var tenantId = AbpSession.TenantId.Value;

            // Works recursively: options for this repository's own columns first, then everything
            // each distinct lookup repository yields.
            async Task<IEnumerable<RepositoryColumnOptions>> ProcessRepository(Data.Repository repository)
            {
                var repoServices = RepositoryFactory.GetRepositoryServices(repository.RepositoryName);
                // Columns get options only when the tenant has an entity type named
                // '<repository>_Other'; otherwise the column loop adds nothing for this
                // repository.
                var otherExists = await Contract.EntityTypeExists($"{repository.RepositoryName}_Other", tenantId);
                var result = new List<RepositoryColumnOptions>();

                foreach (var column in repository.Columns)
                {
                    ImportColumnOptions columnOptions = null;
                    if (otherExists)
                    {
                        // Columns already ending in _Other are skipped, so each base column asks
                        // only for its own '<column>_Other' expansion.
                        if (column.ColumnName.EndsWith("_Other"))
                            continue;

                        columnOptions = await Contract.GetImportExpansionColumnOptions(repository.RepositoryName, $"{column.ColumnName}_Other", tenantId);
                        // An Error result aborts the whole call, including any outer recursion,
                        // with a message naming the _Other column.
                        if (columnOptions.Error is true)
                            throw new UserFriendlyException($"Could not retrieve columns options for {column.ColumnName}_Other");

                        foreach (var option in columnOptions.ColumnOptions)
                        {
                            // Each option becomes a separate single-option entry, merged later by
                            // column name. With AllowCharacters the default input gets a trailing
                            // colon and space, so option Red gives 'Red: ', otherwise 'Red'.
                            if (columnOptions.AllowCharacters)
                            {
                                result.Add(new RepositoryColumnOptions
                                {
                                    ColumnName = column.ColumnName,
                                    OptionMappings = new[] { new OptionMapping { DefaultInputValue = $"{option}: " } },
                                });
                            }
                            else
                            {
                                result.Add(new RepositoryColumnOptions
                                {
                                    ColumnName = column.ColumnName,
                                    OptionMappings = new[] { new OptionMapping { DefaultInputValue = $"{option}" } },
                                });
                            }
                        }
                    }
                }

                // Lookup repositories come from columns with a non-blank LookupTableType; each
                // distinct LookupRepository name is processed once for this repository with the
                // same rules, and its entries are appended under their own column names.
                foreach (var lookupRepositoryName in repository.Columns
                    .Where(x => x.LookupTableType?.IsNotNullOrWhiteSpace() == true)
                    .Select(x => x.LookupRepository)
                    .Distinct()
                    .ToArray())
                {
                    var lookupRepo = Repositories.FirstOrDefault(x => x.RepositoryName == lookupRepositoryName);
                    result.AddRange(await ProcessRepository(lookupRepo));
                }

                return result;
            }

            var repo = await Repositories.FirstOrDefaultAsync(x => x.RepositoryName == repositoryName);
            var result = await ProcessRepository(repo);

            // Merges the per-option entries: three Colour entries of one option each become one
            // Colour entry with three options, in the order they were collected. Lookup-repository
            // columns that share a name with the main repository's columns are merged as well.
            return result?
                .GroupBy(g => g.ColumnName)
                .Select(g => new RepositoryColumnOptions
                {
                    ColumnName = g.Key,
                    OptionMappings = g.SelectMany(x => x.OptionMappings).ToArray(),
                })
                .ToArray();
        }
    }
}
