/*
 * Imports a delimited text file into a repository, one line at a time across parallel workers. It
 * takes its text the same way as the fixed-length importer: from Data, else the given stream, else
 * the file. Each line is split on the configured delimiter; each active column takes the field at
 * its mapped ordinal index and passes it through CaptureColumnData for empty, default and option
 * handling. The entity is then stamped with creator, source and creation time and bulk-merged, and
 * a failing line becomes one data-quality item. After the pass it sets the last-import time, drops
 * the file's resume position and returns the data-quality items for the tenant and execution.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Abp.MultiTenancy;
using Peltafen.Compliance.Agent;
using System.Text;

namespace Peltafen.Compliance.Data.Capture.Services
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class ImportPlainTextFileWithSeparatorsService : ImportServiceBase, ITransientDependency
    {
        public List<InputFileException> ImportPlainTextFileWithSeparators(string icFileName, string fullFileName, MemoryStream fileContent, CancellationToken cancellationToken = default)
        {
            var dataServicesType = GetDataServiceType(this.Repository);
            Debug.Assert(dataServicesType != null);

            // Each character of the separator string is a separator, e.g. "\r\n" gives '\r' and
            // '\n'.
            var seps = Configuration.DetailsLineLineSeparatorString.ToArray();
            var src = Data;
            if (src == null)
            {
                var ms = fileContent;
                if (ms == null)
                {
                    using (var file = File.OpenRead(fullFileName))
                    {
                        ms = new MemoryStream();
                        file.CopyTo(ms);
                    }
                }

                src = Encoding.UTF8.GetString(ms.ToArray());
            }

            var maxInputFileErrorCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // One data service per worker thread, created on first use and reused for the lines
            // that thread handles.
            var dataServicesThreadLocal = new ThreadLocal<IDataServices>(() => (IDataServices)IocManager.GetNotTransient(dataServicesType));

            Parallel
                .ForEach(src.ParseIntoLinesWithSeparator(seps), GetParallelOptions(maxInputFileErrorCts.Token), item => { 
                    // Outside the try, so cancellation ends the loop rather than being recorded
                    // per line.
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        var dataServices = dataServicesThreadLocal.Value;                            
                        var repoData = dataServices.Activate(this.Repository).GetDapperEntityType();

                        foreach (var col in this.Repository.RepositoryColumns.Where(c => c.IsActive))
                        {
                            // Every active column needs exactly one mapping, or each line fails
                            // and is recorded.
                            var map = this.Configuration.ColumnMappings.Single(x => x.RepositoryColumnId == col.Id);

                            // The line's field at the column's ordinal index; CaptureColumnData
                            // handles empty, default and enum mapping.
                            var chunck = map.OrdinalIndex == null ? null : item.chunck.Split(Configuration.Delimiter)[map.OrdinalIndex.Value];

                            // E.g. line "A;B;C" with delimiter ';' and ordinal index 1 gives "B";
                            // index 5 throws out of Split and the catch below records the whole
                            // line as one item.
                            var value = CaptureColumnData(col, map, item.line, chunck);

                            repoData.GetType().GetProperty(col.DatabaseColumn)
                            ?.SetValue(repoData, value);
                        }

                        if (UserId != null)
                        {
                            repoData.GetType().GetProperty("CreatorUserId")
                                ?.SetValue(repoData, (long)UserId);
                        }

                        repoData.GetType().GetProperty("Source")
                            ?.SetValue(repoData, Path.Combine(agentDirectory, icFileName));

                        repoData.GetType().GetProperty("CreationTime")
                            ?.SetValue(repoData, DateTime.Now);

                        // Each line is merged on its own call.
                        dataServices.BulkMerge(repoData);
                    }
                    catch (Exception ex)
                    {
                        dataQualitiesService.AddDataQuality(TenantId, ExecutionId,
                            new InputFileException($"Line: {item.chunck} Error: {ex.ToLogString()}"),
                            this.Repository);
                    }
                });

            // A cancelled run stops before the timestamp and resume position change.
            cancellationToken.ThrowIfCancellationRequested();

            Repository.SetRepositoryProperty(x => x.LastImportTimeStamp, DateTime.Now);

            // After a full pass the file's resume position is removed.
            RemoveLastImportedPosition(TenantId, ExecutionId, fullFileName);

            return dataQualitiesService.GetDataQualityItems(TenantId, ExecutionId);
        }
    }
}
