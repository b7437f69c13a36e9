// Stand-in for iText 7's iText.Layout.Element.Paragraph: a paragraph of text in a font, size and alignment.
using System;
using iText.Kernel.Font;
using iText.Layout.Properties;

namespace iText.Layout.Element
{
    public class Paragraph : IBlockElement, IPdfElement
    {
        private readonly string _text;
        private PdfFont _font;
        private float _fontSize = 12;
        private float _marginBottom;
        private float _shiftDown;

        public Paragraph(string text)
        {
            _text = text;
        }

        internal TextAlignment? TextAlignment { get; private set; }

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

        public Paragraph SetMarginBottom(float value)
        {
            _marginBottom = value;
            return this;
        }

        /// <summary>
        /// Moves the paragraph by the given offsets; a negative top moves it down, as far as space
        /// before it does.
        /// </summary>
        public Paragraph SetRelativePosition(float left, float top, float right, float bottom)
        {
            _shiftDown = Math.Max(0, -top);
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment alignment)
        {
            TextAlignment = alignment;
            return this;
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var font = _font == null ? new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, _fontSize) : new iTextSharp.text.Font(_font.BaseFont, _fontSize);
            var paragraph = new iTextSharp.text.Paragraph(_text, font)
            {
                SpacingAfter = _marginBottom,
                SpacingBefore = _shiftDown
            };
            if (TextAlignment.HasValue)
            {
                paragraph.Alignment = ToElementAlignment(TextAlignment.Value);
            }

            return paragraph;
        }

        internal static int ToElementAlignment(TextAlignment alignment)
        {
            return alignment switch
            {
                Properties.TextAlignment.CENTER => iTextSharp.text.Element.ALIGN_CENTER,
                Properties.TextAlignment.RIGHT => iTextSharp.text.Element.ALIGN_RIGHT,
                Properties.TextAlignment.JUSTIFIED => iTextSharp.text.Element.ALIGN_JUSTIFIED,
                _ => iTextSharp.text.Element.ALIGN_LEFT
            };
        }
    }
}
