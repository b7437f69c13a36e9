// Stand-in for iText 7's iText.Layout.Document: lays elements out on the pages of a PDF document, in the page size
// and margins set (from the next page on, once the document has content); paragraphs and images at a fixed position
// go on the current page out of the flow, a table wider than the space between the margins is fitted to it, and an
// area break starts a new page.
using System;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using PdfPTable = iTextSharp.text.pdf.PdfPTable;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        private readonly PdfDocument _pdfDocument;

        public Document(PdfDocument pdfDocument)
        {
            _pdfDocument = pdfDocument;
        }

        /// <summary>
        /// Pages are written as they end whether or not the flush is immediate.
        /// </summary>
        public Document(PdfDocument pdfDocument, PageSize pageSize, bool immediateFlush) : this(pdfDocument)
        {
            _pdfDocument.PageSetup.SetPageSize(new iTextSharp.text.Rectangle(pageSize.GetWidth(), pageSize.GetHeight()));
        }

        public void SetMargins(float top, float right, float bottom, float left)
        {
            _pdfDocument.PageSetup.SetMargins(left, right, top, bottom);
        }

        public float GetRightMargin()
        {
            return _pdfDocument.PageSetup.RightMargin;
        }

        public float GetTopMargin()
        {
            return _pdfDocument.PageSetup.TopMargin;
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
            var document = _pdfDocument.Document;
            if (element is AreaBreak)
            {
                document.NewPage();
            }
            else if (element is Paragraph { IsFixed: true } paragraph)
            {
                paragraph.DrawFixed(_pdfDocument.Writer.DirectContent);
            }
            else
            {
                var pdfElement = ((IPdfElement)element).ToPdfElement();
                if (pdfElement is PdfPTable { LockedWidth: true } table && table.TotalWidth > document.Right - document.Left)
                {
                    table.LockedWidth = false;
                    table.WidthPercentage = 100;
                }

                document.Add(pdfElement);
            }

            return this;
        }

        public Document Add(Image image)
        {
            _pdfDocument.Document.Add(image.ToPdfImage());
            return this;
        }
    }
}
