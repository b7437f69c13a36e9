// Stand-in for iText 7's iText.Kernel.Utils.PdfMerger: copies pages of read documents, each at its own
// size, to the end of a document being written.
using iText.Kernel.Pdf;

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        private readonly PdfDocument _pdfDocument;

        public PdfMerger(PdfDocument pdfDocument)
        {
            _pdfDocument = pdfDocument;
        }

        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage)
        {
            for (var pageNumber = fromPage; pageNumber <= toPage; pageNumber++)
            {
                _pdfDocument.Document.SetPageSize(from.Reader.GetPageSize(pageNumber));
                _pdfDocument.Document.NewPage();
                var page = _pdfDocument.Writer.GetImportedPage(from.Reader, pageNumber);
                _pdfDocument.Writer.DirectContent.AddTemplate(page, 0, 0);
            }

            return this;
        }
    }
}
