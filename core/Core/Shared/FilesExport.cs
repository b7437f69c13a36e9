/*
 * Builds the PDF parts of an export as byte arrays, which callers add to a shared list in output
 * order, then joins them with MergePdf. Each attachment adds a generated title page, made from
 * HTML through HtmlToPdfExportOptions. When the attachment content is itself a PDF, that content
 * follows the title page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using iText.Kernel.Pdf;
using iText.Kernel.Utils;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Core.Shared
{
    /// <summary>
    /// The parts of a case file's PDF: a section for each attachment (a page naming it, then the
    /// attachment itself when it is a PDF), and the parts merged into one document.
    /// </summary>
    public static class FilesExport
    {
        public static void ReportAttachmentsSections(List<byte[]> pdfs, Job job)
        {
            // A job without an attachment adds nothing to the list.
            ReportAttachmentsSections(pdfs, job.Attachment == null ? Enumerable.Empty<FileAttachment>() : new[] { job.Attachment });
        }

        public static void ReportAttachmentsSections(List<byte[]> pdfs, WorkflowInstance instance)
        {
            ReportAttachmentsSections(pdfs, instance.Attachments);
        }

        public static byte[] MergePdf(byte[][] pdfs)
        {
            // The merged document is closed before ToArray, so the stream holds the finished file.
            using var output = new MemoryStream();
            var document = new PdfDocument(new PdfWriter(output));
            var merger = new PdfMerger(document);
            foreach (var pdf in pdfs)
            {
                var source = new PdfDocument(new PdfReader(new MemoryStream(pdf)));
                // Copies every page of the source, from page 1 to its last page, in the order of
                // the input array.
                merger.Merge(source, 1, source.GetNumberOfPages());
                source.Close();
            }

            document.Close();
            return output.ToArray();
        }

        private static void ReportAttachmentsSections(List<byte[]> pdfs, IEnumerable<FileAttachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                // The code and file name are HTML-encoded, so characters such as < or & stay text
                // and do not break the page markup.
                var html = $"<html><body><h2>{WebUtility.HtmlEncode(attachment.Code)}</h2><p>{WebUtility.HtmlEncode(attachment.FileName)}</p></body></html>";
                pdfs.Add(new HtmlToPdfExportOptions().ConvertHtmlToPdf(Encoding.UTF8.GetBytes(html), new ProcessingContext()));
                // Only content with more than 4 bytes that starts with the "%PDF" signature is
                // appended. Any other content gets just its title page.
                if (attachment.Content != null && attachment.Content.Length > 4 && Encoding.ASCII.GetString(attachment.Content, 0, 4) == "%PDF")
                {
                    pdfs.Add(attachment.Content);
                }
            }
        }
    }
}
