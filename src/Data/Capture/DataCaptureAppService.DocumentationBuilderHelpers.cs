/*
 * Draws each handled page's number on a new content stream inserted before the page's existing
 * content, so the page's own drawing is painted over it.
 */
using iText.Kernel.Events;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Properties;


namespace Peltafen.Compliance.Data.Capture
{
    internal partial class DocumentationBuilder
    {
        private class DocumentationBuilderEventHandler : IEventHandler
        {
            public void HandleEvent(Event @event)
            {
                PdfDocumentEvent docEvent = (PdfDocumentEvent)@event;
                PdfDocument pdfDoc = docEvent.GetDocument();
                PdfPage page = docEvent.GetPage();
                PdfCanvas pdfCanvas = new PdfCanvas(page.NewContentStreamBefore(), page.GetResources(), pdfDoc);
                Rectangle rectangle = new Rectangle(0, 600, 130, 300);
                // The box spans x 0 to 130 and y 600 to 900, so the number is centred at (65, 750)
                // in page units.
                new Canvas(pdfCanvas, rectangle).ShowTextAligned(pdfDoc.GetPageNumber(page).ToString(), rectangle.GetLeft() + rectangle.GetWidth() / 2, rectangle.GetTop() - rectangle.GetHeight() / 2, TextAlignment.CENTER);
            }
        }
    }
}
