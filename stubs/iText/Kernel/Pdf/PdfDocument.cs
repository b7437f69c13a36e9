// Stand-in for iText 7's iText.Kernel.Pdf.PdfDocument: an iTextSharp document, open for content, written
// to the writer's stream, the handlers added for a page's end called as each page ends; or a document read
// by a reader. Disposing it closes it.
using System;
using System.Collections.Generic;
using iText.Kernel.Events;
using iTextSharp.text;

namespace iText.Kernel.Pdf
{
    public class PdfDocument : IDisposable
    {
        public PdfDocument(PdfWriter writer)
        {
            Document = new Document(PageSize.A4);
            Writer = iTextSharp.text.pdf.PdfWriter.GetInstance(Document, writer.Stream);
            Document.Open();
        }

        public PdfDocument(PdfReader reader)
        {
            Reader = reader.Reader;
        }

        internal Document Document { get; }

        internal iTextSharp.text.pdf.PdfReader Reader { get; }

        internal iTextSharp.text.pdf.PdfWriter Writer { get; }

        private readonly List<IEventHandler> _endPageHandlers = new List<IEventHandler>();

        public void AddEventHandler(string type, IEventHandler handler)
        {
            if (type == PdfDocumentEvent.END_PAGE)
            {
                _endPageHandlers.Add(handler);
                Writer.PageEvent ??= new PageEvents(this);
            }
        }

        public int GetPageNumber(PdfPage page)
        {
            return page.Number;
        }

        /// <summary>
        /// The pages of a read document; of one being written, the pages so far.
        /// </summary>
        public int GetNumberOfPages()
        {
            return Reader?.NumberOfPages ?? Writer.PageNumber;
        }

        public void Close()
        {
            if (Reader != null)
            {
                Reader.Close();
            }
            else if (Document.IsOpen())
            {
                Document.Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        private class PageEvents : iTextSharp.text.pdf.PdfPageEventHelper
        {
            private readonly PdfDocument _document;

            public PageEvents(PdfDocument document)
            {
                _document = document;
            }

            public override void OnEndPage(iTextSharp.text.pdf.PdfWriter writer, Document document)
            {
                var page = new PdfPage(writer, writer.PageNumber);
                foreach (var handler in _document._endPageHandlers)
                {
                    handler.HandleEvent(new PdfDocumentEvent(PdfDocumentEvent.END_PAGE, _document, page));
                }
            }
        }
    }
}
