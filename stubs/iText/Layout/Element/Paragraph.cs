// Stand-in for iText 7's iText.Layout.Element.Paragraph: a paragraph of text in a font, size and alignment.
using iText.Kernel.Font;
using iText.Layout.Properties;

namespace iText.Layout.Element
{
    public class Paragraph : IBlockElement, IPdfElement
    {
        private readonly string _text;
        private PdfFont _font;
        private float _fontSize = 12;
        private TextAlignment? _alignment;

        public Paragraph(string text)
        {
            _text = text ?? string.Empty;
        }

        public Paragraph SetFont(PdfFont font)
        {
            _font = font;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            _fontSize = fontSize;
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment alignment)
        {
            _alignment = alignment;
            return this;
        }

        internal void SetDefaultAlignment(TextAlignment alignment)
        {
            _alignment ??= alignment;
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var font = _font == null ? new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, _fontSize) : new iTextSharp.text.Font(_font.BaseFont, _fontSize);
            return new iTextSharp.text.Paragraph(_text, font) { Alignment = Cell.ToPdfAlignment(_alignment) };
        }
    }
}
