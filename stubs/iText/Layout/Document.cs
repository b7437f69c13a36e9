// Stand-in for iText 7's iText.Layout.Document: lays elements out on the pages of a PDF document.
using System;
using iText.Kernel.Pdf;
using iText.Layout.Element;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        private readonly PdfDocument _pdfDocument;

        public Document(PdfDocument pdfDocument)
        {
            _pdfDocument = pdfDocument;
        }

        public void Close()
        {
            _pdfDocument.Close();
        }

        public void Dispose()
        {
            Close();
        }

        public Document Add(IBlockElement element)
        {
            _pdfDocument.Document.Add(((IPdfElement)element).ToPdfElement());
            return this;
        }
    }
}
