/*
 * Imports a fixed-length text file into a repository, one record per DetailsLineLength characters,
 * spread over parallel workers. The text comes from the base class's Data when set, else from the
 * given stream, else from the file on disk. For each record a worker builds a new entity from its
 * own data service, cuts each active column's field by start index and length, applies the
 * column's default and option mapping, stamps creator, source and creation time and bulk-merges
 * the entity. A failing record becomes one data-quality item. After the pass it sets the
 * repository's last-import time, drops the resume position for the file and returns the
 * data-quality items for the tenant and execution.
 */
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using System;
using Abp.Extensions;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peltafen.Compliance.EntityFrameworkCore;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Agent;
using System.Runtime.CompilerServices;
using System.Text;

namespace Peltafen.Compliance.Data.Capture.Services
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class ImportPlainTextFileOfFixedLengthService : ImportServiceBase, ITransientDependency
    {
        public List<InputFileException> ImportPlainTextFileOfFixedLength(
            string icFileName,
            string fullFileName, MemoryStream fileContent,
            CancellationToken cancellationToken = default)
        {
            // The data service type is looked up by repository name; each worker thread later
            // resolves its own instance of it.
            var dataServicesType = GetDataServiceType(this.Repository);
            Debug.Assert(dataServicesType != null);

            // Data takes precedence over both fileContent and the file on disk.
            var src = Data;
            if (src == null)
            {
                // MemoryStream.ToArray copies the whole buffer whatever its Position, so a stream
                // left at its end still yields every byte.
                var ms = fileContent;
                if (ms == null)
                {
                    using (var file = File.OpenRead(fullFileName))
                    {
                        ms = new MemoryStream();
                        file.CopyTo(ms);
                    }
                }

                // Decoded as UTF-8, so fixed lengths count characters and accented letters are kept.
                src = Encoding.UTF8.GetString(ms.ToArray());
            }

            // Integer division, e.g. 1050 characters with 100 per record give 10; the assert only
            // runs in debug builds.
            long total = src.Length / Configuration.DetailsLineLength;

            Debug.Assert(total > 0);

            // The linked source is cancelled whenever the caller's token is, so the parallel
            // options see the caller's cancellation.
            var maxInputFileErrorCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Each thread resolves its data service once and reuses it for all records it handles,
            // so no instance is used by two threads at once.
            var dataServicesThreadLocal = new ThreadLocal<IDataServices>(() => (IDataServices)IocManager.GetNotTransient(dataServicesType));

            Parallel
                .ForEach(src.ParseIntoLinesOfFixedLength(Configuration.DetailsLineLength), GetParallelOptions(maxInputFileErrorCts.Token), item => {
                    // Outside the try, so cancellation ends the loop instead of being recorded as
                    // a data-quality item.
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        var dataServices = dataServicesThreadLocal.Value;
                        // A new entity for each record, so values from one record never carry over
                        // to the next.
                        var repoData = dataServices.Activate(this.Repository).GetDapperEntityType();

                        foreach (var col in this.Repository.RepositoryColumns.Where(c => c.IsActive))
                        {
                            // Single requires exactly one mapping for every active column;
                            // otherwise each record fails and is recorded.
                            var map = this.Configuration.ColumnMappings.Single(x => x.RepositoryColumnId == col.Id);

                            // Start and length are passed through Between against the record
                            // length before Substring, e.g. record "ABC12345" with start 3 and
                            // length 5 gives "12345", and with no length the rest from index 3.
                            var chunck = map.Length == null
                                ? item.chunck.Substring(((int)map.StartIndex).Between(0, item.chunck.Length - 1))
                                : item.chunck.Substring(((int)map.StartIndex).Between(0, item.chunck.Length - 1), ((int)map.Length).Between(0, item.chunck.Length - ((int)map.StartIndex).Between(0, item.chunck.Length - 1)));

                            // An empty field takes the default when there is one, e.g. "" with
                            // default "0" gives "0"; with no default the empty field is kept.
                            var value = chunck.NullIfEmpty() != null || map.DefaultValue == null
                                ? chunck
                                : map.DefaultValue;

                            // When a column has a non-String option set, the value is replaced by
                            // the Value of the option whose Key matches, with "NULL" as the key
                            // for a null value; no match or more than one such set throws and
                            // fails the record.
                            if (col.RepositoryColumnOptions?.Any(x => x.Type != RepositoryColumnTypes.String) == true)
                            {
                                value = col.RepositoryColumnOptions.Where(x => x.Type != RepositoryColumnTypes.String)
                                    .Single()
                                    .Options.Single(x => x.Key == (value == null ? "NULL" : value))
                                    .Value;
                            };

                            // A column whose DatabaseColumn names no property on the entity is
                            // skipped without error.
                            repoData.GetType().GetProperty(col.DatabaseColumn)
                            ?.SetValue(repoData, value);
                        }

                        // The creator is set only when the import runs for a user.
                        if (UserId != null)
                        {
                            repoData.GetType().GetProperty("CreatorUserId")
                                ?.SetValue(repoData, (long)UserId);
                        }

                        // Source records the file name under the agent directory, not the full
                        // path that was read.
                        repoData.GetType().GetProperty("Source")
                            ?.SetValue(repoData, Path.Combine(agentDirectory, icFileName));

                        repoData.GetType().GetProperty("CreationTime")
                            ?.SetValue(repoData, DateTime.Now);

                        // Each record is merged on its own call.
                        dataServices.BulkMerge(repoData);
                    }
                    catch (Exception ex)
                    {
                        // The item text holds the whole record and the error, so a failed record
                        // can be found in the file.
                        dataQualitiesService.AddDataQuality(TenantId, ExecutionId,
                            new InputFileException($"Line: {item.chunck} Error: {ex.ToLogString()}"),
                            this.Repository);
                    }
                });

            // A cancelled run stops here, before the timestamp and resume position are touched.
            cancellationToken.ThrowIfCancellationRequested();

            Repository.SetRepositoryProperty(x => x.LastImportTimeStamp, DateTime.Now);

            // The whole file has been processed, so its resume position is dropped.
            RemoveLastImportedPosition(TenantId, ExecutionId, fullFileName);

            return dataQualitiesService.GetDataQualityItems(TenantId, ExecutionId);
        }
    }
}
