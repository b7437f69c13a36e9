// Stand-in for iText 7's iText.Layout.Element.Paragraph: a paragraph of texts in a font, size, colour, weight and
// alignment, in the flow or at a fixed position on the page.
using System;
using System.Collections.Generic;
using System.Linq;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Layout.Properties;
using ColumnText = iTextSharp.text.pdf.ColumnText;
using PdfContentByte = iTextSharp.text.pdf.PdfContentByte;

namespace iText.Layout.Element
{
    public class Paragraph : IBlockElement, IPdfElement
    {
        private readonly List<Text> _texts = new List<Text>();
        private TextStyle _style = new TextStyle();
        private float _marginBottom;
        private float _shiftDown;
        private TextAlignment? _alignment;
        private (float Left, float Bottom, float Width)? _fixedPosition;

        public Paragraph()
        {
        }

        public Paragraph(string text)
        {
            _texts.Add(new Text(text));
        }

        internal bool IsFixed => _fixedPosition.HasValue;

        public Paragraph Add(Text text)
        {
            _texts.Add(text);
            return this;
        }

        public Paragraph Add(string text)
        {
            return Add(new Text(text));
        }

        public Paragraph SetFont(PdfFont font)
        {
            _style.Font = font;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            _style.FontSize = fontSize;
            return this;
        }

        public Paragraph SetFontColor(Color color)
        {
            _style.FontColor = color;
            return this;
        }

        public Paragraph SetBold()
        {
            _style.Bold = true;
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

        /// <summary>
        /// Places the paragraph on the current page, its bottom at the given height, out of the flow.
        /// </summary>
        public Paragraph SetFixedPosition(float left, float bottom, float width)
        {
            _fixedPosition = (left, bottom, width);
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

        /// <summary>
        /// The font, size, colour and weight of the cell the paragraph is in, where the paragraph sets none of its own.
        /// </summary>
        internal void SetDefaultStyle(TextStyle style)
        {
            _style = _style.Within(style);
        }

        /// <summary>
        /// Draws the paragraph at its fixed position: laid out once to measure its height, then drawn with its
        /// last line at the bottom given.
        /// </summary>
        internal void DrawFixed(PdfContentByte canvas)
        {
            var (left, bottom, width) = _fixedPosition.Value;
            var measure = new ColumnText(canvas);
            measure.SetSimpleColumn(left, 0, left + width, 10000);
            measure.AddElement(((IPdfElement)this).ToPdfElement());
            measure.Go(true);
            var column = new ColumnText(canvas);
            column.SetSimpleColumn(left, 0, left + width, bottom + 10000 - measure.YLine);
            column.AddElement(((IPdfElement)this).ToPdfElement());
            column.Go();
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var leading = 1.5f * (_texts.Count == 0 ? _style.Size : _texts.Max(t => t.Style.Within(_style).Size));
            var paragraph = new iTextSharp.text.Paragraph(leading)
            {
                Font = _style.ToFont(),
                Alignment = ToElementAlignment(_alignment),
                SpacingAfter = _marginBottom,
                SpacingBefore = _shiftDown
            };
            foreach (var text in _texts)
            {
                paragraph.Add(text.ToChunk(_style));
            }

            return paragraph;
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
