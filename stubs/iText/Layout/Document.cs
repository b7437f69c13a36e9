// Stand-in for iText 7's iText.Layout.Document: lays elements out on the pages of a PDF document.
using iText.Kernel.Pdf;
using iText.Layout.Element;

namespace iText.Layout
{
    public class Document
    {
        private readonly PdfDocument _pdfDocument;

        public Document(PdfDocument pdfDocument)
        {
            _pdfDocument = pdfDocument;
        }

        public void Close()
        {
            _pdfDocument.Document.Close();
        }

        public Document Add(IBlockElement element)
        {
            _pdfDocument.Document.Add(((IPdfElement)element).ToPdfElement());
            return this;
        }
    }
}
