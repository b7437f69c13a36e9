/*
 * Runs one queued plain-text import. It loads the import configuration with its repository, lets
 * the loader service turn it into a configuration, repository and column options, and builds the
 * file path under the agent directory. It then hands the file to the fixed-length or the separated
 * service, whichever fits the configuration type. The chosen service must be initialized with the
 * tenant, user, execution id and directory before its import call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Data.Capture.Services;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Data.Capture
{
    public partial class ImportServiceJobLauncher
    {
        /// <summary>
        /// Imports the staged file of a queued import with its configuration: a fixed-length file by the fixed-length
        /// service, any other by the separated one. Returns the rows that failed.
        /// </summary>
        public List<InputFileException> ImportFile(ImportServiceArgs args)
        {
            // The context is resolved from the container and disposed when the import ends, so the
            // whole import runs inside it.
            using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
            {
                // Single throws when no configuration has the id. Include loads Repository with
                // it, for the loader to read.
                var importConfiguration = context.ImportConfiguration
                    .Include(x => x.Repository)
                    .Single(x => x.Id == args.ImportConfigurationId);

                // The loader fills three out values used by both import paths below.
                LocalIocManager.Resolve<ImportConfigurationLoaderService>().LoadAndValidatePlainTextImportConfigurationAndRepository(importConfiguration,
                    out var configuration, out var repository, out var repositoryColumnsOptions);

                var fullFileName = Path.Combine(agentDirectory, args.FileName);

                // Only PlainTextFixedLength goes to the fixed-length service. Every other
                // configuration type falls through to the separated one.
                if (configuration.ConfigurationType == ConfigurationType.PlainTextFixedLength)
                {
                    var fixedLengthService = LocalIocManager.Resolve<ImportPlainTextFileOfFixedLengthService>();
                    // Initialize comes before the import call, which works with the state it sets.
                    fixedLengthService.Initialize(configuration, repository, repositoryColumnsOptions, args.TenantId, args.UserIdentifier.UserId, args.ExecutionId, agentDirectory);
                    return fixedLengthService.ImportPlainTextFileOfFixedLength(args.FileName, fullFileName, null);
                }

                // The separated path is set up the same way as the fixed-length one: resolve,
                // initialize, then import.
                var separatorsService = LocalIocManager.Resolve<ImportPlainTextFileWithSeparatorsService>();
                separatorsService.Initialize(configuration, repository, repositoryColumnsOptions, args.TenantId, args.UserIdentifier.UserId, args.ExecutionId, agentDirectory);
                return separatorsService.ImportPlainTextFileWithSeparators(args.FileName, fullFileName, null);
            }
        }
    }
}
