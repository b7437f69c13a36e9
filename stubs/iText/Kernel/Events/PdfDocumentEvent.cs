// Stand-in for iText 7's iText.Kernel.Events.PdfDocumentEvent: an event of a page of a document.
using iText.Kernel.Pdf;

namespace iText.Kernel.Events
{
    public class PdfDocumentEvent : Event
    {
        public const string END_PAGE = "EndPdfPage";

        private readonly PdfDocument _document;
        private readonly PdfPage _page;

        public PdfDocumentEvent(string type, PdfDocument document, PdfPage page) : base(type)
        {
            _document = document;
            _page = page;
        }

        public PdfDocument GetDocument()
        {
            return _document;
        }

        public PdfPage GetPage()
        {
            return _page;
        }
    }
}
