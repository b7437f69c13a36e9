/*
 * Converts UTF-8 HTML bytes into PDF bytes in memory. The stylesheet of the given context styles
 * the parsed elements.
 */
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace Peltafen.Compliance.Core.Shared
{
    /// <summary>
    /// Lays an HTML page (UTF-8) out on A4 PDF pages, through iTextSharp's HTML worker.
    /// </summary>
    public class HtmlToPdfExportOptions
    {
        public byte[] ConvertHtmlToPdf(byte[] html, ProcessingContext processingContext)
        {
            using var output = new MemoryStream();
            // Each margin is 36 points, which is half an inch, since a point is 1/72 inch.
            var document = new Document(PageSize.A4, 36, 36, 36, 36);
            PdfWriter.GetInstance(document, output);
            document.Open();
            using (var worker = new HtmlWorker(document) { Style = processingContext.StyleSheet })
            {
                worker.Parse(new StringReader(Encoding.UTF8.GetString(html)));
            }

            // Closing the document writes the rest of the PDF to the stream, so ToArray must come
            // after it.
            document.Close();
            return output.ToArray();
        }
    }
}
