// Stand-in for iText 7's iText.Layout.Canvas: text placed on a canvas within an area, in the font size set.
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
        private float _fontSize = 12;

        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea)
        {
            _pdfCanvas = pdfCanvas;
        }

        public Canvas SetFontSize(float fontSize)
        {
            _fontSize = fontSize;
            return this;
        }

        public Canvas ShowTextAligned(string text, float x, float y, TextAlignment textAlign)
        {
            var alignment = textAlign switch
            {
                TextAlignment.CENTER => PdfElement.ALIGN_CENTER,
                TextAlignment.RIGHT => PdfElement.ALIGN_RIGHT,
                _ => PdfElement.ALIGN_LEFT
            };
            ColumnText.ShowTextAligned(_pdfCanvas.Content, alignment, new Phrase(text, new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, _fontSize)), x, y, 0);
            return this;
        }
    }
}
