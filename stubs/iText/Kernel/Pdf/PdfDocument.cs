// Stand-in for iText 7's iText.Kernel.Pdf.PdfDocument: an iTextSharp document, open for content, written
// to the writer's stream.
using iTextSharp.text;

namespace iText.Kernel.Pdf
{
    public class PdfDocument
    {
        public PdfDocument(PdfWriter writer)
        {
            Document = new Document(PageSize.A4);
            Writer = iTextSharp.text.pdf.PdfWriter.GetInstance(Document, writer.Stream);
            Document.Open();
        }

        internal Document Document { get; }

        internal iTextSharp.text.pdf.PdfWriter Writer { get; }
    }
}
