// Stand-in for iText 7's iText.Kernel.Pdf.PdfDocument: an iTextSharp document, opened for content when first
// used (so that the page size and margins set before are those of its first page), written to the writer's
// stream, the handlers added for a page's end called as each page ends; or a document read by a reader.
// Disposing it closes it.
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
            PageSetup = new Document(PageSize.A4);
            _writer = iTextSharp.text.pdf.PdfWriter.GetInstance(PageSetup, writer.Stream);
        }

        public PdfDocument(PdfReader reader)
        {
            Reader = reader.Reader;
        }

        internal Document Document => Opened(PageSetup);

        /// <summary>
        /// The document, not opened by this: the page size and margins set on it hold from its first page if it is
        /// not yet open, else from the next.
        /// </summary>
        internal Document PageSetup { get; }

        internal iTextSharp.text.pdf.PdfReader Reader { get; }

        internal iTextSharp.text.pdf.PdfWriter Writer => Opened(_writer);

        private readonly iTextSharp.text.pdf.PdfWriter _writer;
        private readonly List<IEventHandler> _endPageHandlers = new List<IEventHandler>();
        private bool _opened;

        public void AddEventHandler(string type, IEventHandler handler)
        {
            if (type == PdfDocumentEvent.END_PAGE)
            {
                _endPageHandlers.Add(handler);
                Writer.PageEvent ??= new PageEvents(this);
            }
        }

        /// <summary>
        /// The size of the pages a document being written starts from now on.
        /// </summary>
        public Geom.PageSize GetDefaultPageSize()
        {
            return new Geom.PageSize(PageSetup.PageSize.Width, PageSetup.PageSize.Height);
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

        private T Opened<T>(T value)
        {
            if (!_opened && _writer != null)
            {
                _opened = true;
                PageSetup.Open();
            }

            return value;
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
