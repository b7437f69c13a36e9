/*
 * Builds a case file DTO for the given jobs. It loads the workflow's definition and creator, and
 * each job's assignee and acknowledging procedure, through the current DbContext. It then renders
 * the file to PDF bytes and caches those bytes under the token of a new PDF FileDto named after
 * the workflow code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Workflows
{
    public static class WorkflowApplicationServiceExtensions
    {
        /// <summary>
        /// The case file with its jobs, and its routing sheet drawn as a PDF kept in the temp file cache
        /// (fetched at /api/File/DownloadTempFile).
        /// </summary>
        public static async Task<WorkflowFileDto> ConvertWorkflowToPdfForUserJobAsync(this WorkflowApplicationService service, WorkflowInstance instance, List<Job> jobs)
        {
            var context = await service.DbContextProvider.GetDbContextAsync();
            await context.Entry(instance).Reference(i => i.WorkflowDefinition).LoadAsync();
            await context.Entry(instance).Reference(i => i.Creator).LoadAsync();
            foreach (var job in jobs)
            {
                await context.Entry(job).Reference(j => j.Assignee).LoadAsync();
                await context.Entry(job).Reference(j => j.DistributingProcedureAcknowledging).LoadAsync();
            }

            var file = new WorkflowFileDto { File = instance, Jobs = jobs };
            var pdf = new WorkflowExporterService().ExportToPdf(file);
            file.Pdf = new FileDto($"{instance.WorkflowCode}.pdf", FileDto.MimeTypes.ApplicationPdf);
            // The returned DTO carries only the token; the PDF bytes live in the temp file cache
            // under that token.
            IocManager.Instance.Resolve<ITempFileCacheManager>().SetFile(file.Pdf.FileToken, pdf);
            return file;
        }
    }
}
