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
            _alignment = alignment;
            return this;
        }

        /// <summary>
        /// The alignment of the cell the paragraph is in, where the paragraph sets none of its own.
        /// </summary>
        internal void SetDefaultAlignment(TextAlignment alignment)
        {
            _alignment ??= alignment;
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var font = _font == null ? new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, _fontSize) : new iTextSharp.text.Font(_font.BaseFont, _fontSize);
            return new iTextSharp.text.Paragraph(_text, font)
            {
                Alignment = ToElementAlignment(_alignment),
                SpacingAfter = _marginBottom,
                SpacingBefore = _shiftDown
            };
        }

        private static int ToElementAlignment(TextAlignment? alignment)
        {
            return alignment switch
            {
                TextAlignment.CENTER => iTextSharp.text.Element.ALIGN_CENTER,
                TextAlignment.RIGHT => iTextSharp.text.Element.ALIGN_RIGHT,
                TextAlignment.JUSTIFIED => iTextSharp.text.Element.ALIGN_JUSTIFIED,
                _ => iTextSharp.text.Element.ALIGN_LEFT
            };
        }
    }
}
