/*
 * Shared base for the plain-text importers. Its properties hold one import's state: configuration,
 * repository, column options, tenant, user, execution id and optional preloaded text, all with
 * private setters. CaptureColumnData turns one raw field into a column value and records failures
 * as data-quality items instead of throwing. GetDataServiceType finds the data service for a
 * repository by name. Get, Set and RemoveLastImportedPosition keep a resume position per folder,
 * file and execution id; Get and Remove join the transaction of the current unit of work, while
 * Set writes through a new non-transactional unit.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Storage;
using System.Collections.Concurrent;
using System.Reflection;
using System.Collections.Generic;
using Abp.MultiTenancy;
using Abp.Timing;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Data.Repos;

namespace Peltafen.Compliance.Data.Capture.Services
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class ImportServiceBase : DomainService, ITransientDependency
    {
        protected const int BufferSize = 500000;

        protected readonly string[] nullDateTimeData;

        protected int MaxInputFileErrors { get; private set; }

        protected PlainTextImportConfiguration Configuration { get; private set; }

        protected Repository Repository { get; private set; }

        protected IEnumerable<RepositoryColumnOptions> RepositoryColumnsOptions { get; private set; }

        protected int? TenantId { get; private set; }

        protected long? UserId { get; private set; }

        /// <summary>
        /// Scopes the data-quality items and resume positions of one run.
        /// </summary>
        protected string ExecutionId { get; private set; }

        /// <summary>
        /// When set, the importers parse this text instead of reading the stream or the file.
        /// </summary>
        protected string Data { get; private set; }

        protected object CaptureColumnData(RepositoryColumn col,
            PlainTextColumnMapping map, long ln, string chunck)
        {
            object value = null;

            try
            {
                // A mapped, non-enum column whose field is empty, or is a null value for its type
                // while no default exists, gets null; a mandatory one also throws, which the catch
                // records. E.g. index 2 with field "" and default "X" still gives null here.
                if (map.OrdinalIndex != null && col.EnumType == null && (chunck.NullIfEmpty() == null
                     || (map.DefaultValue == null && Converters.IsNullValue(col.Type, chunck.NullIfEmpty()))))
                {
                    if (col.IsMandatory)
                        throw new ConfigurationException($"Mandatory column {col.Name} is empty");
                }
                else if (map.OrdinalIndex != null || map.DefaultValue != null)
                {
                    // The InputFileException is handed to the data-quality service with the value,
                    // so a failed conversion can be recorded against this column.
                    dataQualitiesService.Convert(col.Type, (chunck ?? map.DefaultValue).NullIfEmpty(), out value, TenantId,
                            ExecutionId, new InputFileException($"Line: {chunck ?? map.DefaultValue} Error: Invalid Value For Column: {col.DatabaseColumn}"), Repository);

                    if (col.EnumType != null)
                    {
                        // For an enum column the converted value is replaced by the Value of the
                        // first option whose Key equals the raw field, with "null" as the key for
                        // a missing field; with no matching key FirstOrDefault gives null, reading
                        // Value throws and the catch records it.
                        var options = col.GetRepositoryColumnsOptions().First().Options;

                        value = options.FirstOrDefault(x => x.Key ==
                            (chunck == null ? "null" : chunck)).
                            Value;
                    }
                }
                else
                    value = null;
            }
            catch (Exception ex)
            {
                // Failures are recorded and the method still returns, so one bad field does not
                // stop the line.
                dataQualitiesService.AddDataQuality(TenantId, ExecutionId,
                            new InputFileException($"Line: {chunck ?? map.DefaultValue} Error: {ex.ToLogString()}"), Repository);
            }

            return value;
        }

        /// <summary>
        /// The data service type that the repository services holding the repository name for it.
        /// </summary>
        protected Type GetDataServiceType(Repository repository)
        {
            var dataServiceType = LocalIocManager.Resolve<RepositoryFactory>().GetRepositoryServices(repository.Name)
                .GetRepositoryDataServiceType(repository.Name);

            return dataServiceType;
        }

        /// <summary>
        /// Needs a unit of work with an active DbContext that has a transaction: a new position row
        /// of 0 is saved inside that transaction, so it commits or rolls back with the import.
        /// </summary>
        protected long GetLastImportedPosition(int? tenantId, string executionId, string fullFileName)
        {
            var directory = Path.GetDirectoryName(fullFileName);
            var fileName = Path.GetFileName(fullFileName);

            using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
            {
                // Matched by folder, file name and execution id, so the same file under another
                // execution keeps its own position.
                var maybeLastImportedPosition = context.LastImportedPosition
                    .SingleOrDefault(x => x.Folder == directory && x.File == fileName && x.ExecutionId == executionId);

                if (maybeLastImportedPosition == null)
                {
                    context.LastImportedPosition.Add(new LastImportedPosition
                    {
                        ExecutionId = executionId,
                        Folder = directory,
                        File = fileName,
                        Position = 0
                    });

                    context.Database.UseTransaction(CurrentUnitOfWork.GetAllActiveDbContexts().ElementAt(0).Database.CurrentTransaction.GetDbTransaction());
                    context.SaveChanges();

                    return 0;
                }

                return maybeLastImportedPosition.Position;
            }
        }

        /// <summary>
        /// Also matches the tenant; when no row matches nothing happens, and a removal commits or
        /// rolls back with the current unit's transaction.
        /// </summary>
        protected void RemoveLastImportedPosition(int? tenantId, string executionId, string fullFileName)
        {
            var directory = Path.GetDirectoryName(fullFileName);
            var fileName = Path.GetFileName(fullFileName);

            using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
            {
                var lip = context.LastImportedPosition
                    .Where(x => x.Folder == directory).Where(x => x.File == fileName).Where(x => x.ExecutionId == executionId)
                    .Where(x=>x.TenantId == tenantId).FirstOrDefault();
                {
                    if (lip != null)
                    {
                        context.LastImportedPosition.Remove(lip);

                        context.Database.UseTransaction(CurrentUnitOfWork.GetAllActiveDbContexts().ElementAt(0).Database.CurrentTransaction.GetDbTransaction());
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// The row must already exist, as GetLastImportedPosition creates it; Single throws
        /// otherwise.
        /// </summary>
        protected void SetLastImportedPosition(int? tenantId, string executionId, string fullFileName, long lastImportedPosition)
        {
            using (var uow = LocalIocManager.Resolve<IUnitOfWorkManager>().Begin(new UnitOfWorkOptions
            { 
                Scope = TransactionScopeOption.RequiresNew,
                IsTransactional = false
            }))
            using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
            {
                        CurrentUnitOfWork.SetTenantId(tenantId);
                        // The new unit is not transactional: there is no transaction to join, so the
                        // position is kept whatever becomes of the import's own.
                        context.Database.UseTransaction(CurrentUnitOfWork.GetAllActiveDbContexts().FirstOrDefault()?.Database.CurrentTransaction?.GetDbTransaction());
                        context.LastImportedPosition
                            .Single(x => x.Folder == Path.GetDirectoryName(fullFileName) && x.File == Path.GetFileName(fullFileName) && x.ExecutionId == executionId)
                            .Position = lastImportedPosition;

                        context.SaveChanges();
            }
        }
    }
}
