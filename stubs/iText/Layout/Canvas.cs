// Stand-in for iText 7's iText.Layout.Canvas: text placed on a canvas within an area, in the font size set, and
// blocks laid out from the area's top.
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfElement = iTextSharp.text.Element;
using Phrase = iTextSharp.text.Phrase;
using ColumnText = iTextSharp.text.pdf.ColumnText;

namespace iText.Layout
{
    public class Canvas
    {
        private readonly PdfCanvas _pdfCanvas;
        private readonly Rectangle _rootArea;
        private float _fontSize = 12;

        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea)
        {
            _pdfCanvas = pdfCanvas;
            _rootArea = rootArea;
        }

        public Canvas Add(IBlockElement element)
        {
            // Each Add starts a new column at the area's top, so blocks added in turn overlap,
            // where iText flows each one below the last.
            var column = new ColumnText(_pdfCanvas.Content);
            column.SetSimpleColumn(_rootArea.X, _rootArea.Y, _rootArea.X + _rootArea.Width, _rootArea.Y + _rootArea.Height);
            column.AddElement(((IPdfElement)element).ToPdfElement());
            column.Go();
            return this;
        }

        public Canvas SetFontSize(float fontSize)
        {
            // Here the size only reaches ShowTextAligned; iText also applies it to blocks added
            // later.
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
