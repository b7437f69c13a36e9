// Stand-in for iText 7's iText.Layout.Canvas: text placed on a canvas within an area.
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Properties;
using PdfElement = iTextSharp.text.Element;
using Phrase = iTextSharp.text.Phrase;
using ColumnText = iTextSharp.text.pdf.ColumnText;

namespace iText.Layout
{
    public class Canvas
    {
        private readonly PdfCanvas _pdfCanvas;

        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea)
        {
            _pdfCanvas = pdfCanvas;
        }

        public Canvas ShowTextAligned(string text, float x, float y, TextAlignment textAlign)
        {
            var alignment = textAlign switch
            {
                TextAlignment.CENTER => PdfElement.ALIGN_CENTER,
                TextAlignment.RIGHT => PdfElement.ALIGN_RIGHT,
                _ => PdfElement.ALIGN_LEFT
            };
            ColumnText.ShowTextAligned(_pdfCanvas.Content, alignment, new Phrase(text), x, y, 0);
            return this;
        }
    }
}
