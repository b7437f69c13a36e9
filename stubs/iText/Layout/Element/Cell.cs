// Stand-in for iText 7's iText.Layout.Element.Cell: a table cell of blocks and images, an iTextSharp table cell
// with its alignment, background, height and border (a thin black line unless set); its paragraphs are aligned and
// in the font, size, colour and weight it says where they say nothing themselves.
using System.Collections.Generic;
using iText.Kernel.Colors;
using iText.Layout.Borders;
using iText.Layout.Properties;
using iTextSharp.text.pdf;
using PdfFont = iText.Kernel.Font.PdfFont;

namespace iText.Layout.Element
{
    public class Cell
    {
        private readonly List<object> _content = new List<object>();
        private readonly TextStyle _style = new TextStyle();
        private TextAlignment? _textAlignment;
        private VerticalAlignment? _verticalAlignment;
        private Color _backgroundColor;
        private float? _height;
        private Border _border = new SolidBorder(ColorConstants.BLACK, 0.5f);

        public Cell Add(IBlockElement element)
        {
            _content.Add(element);
            return this;
        }

        public Cell Add(Image image)
        {
            _content.Add(image);
            return this;
        }

        public Cell SetTextAlignment(TextAlignment alignment)
        {
            _textAlignment = alignment;
            return this;
        }

        public Cell SetFont(PdfFont font)
        {
            _style.Font = font;
            return this;
        }

        public Cell SetFontSize(float fontSize)
        {
            _style.FontSize = fontSize;
            return this;
        }

        public Cell SetFontColor(Color color)
        {
            _style.FontColor = color;
            return this;
        }

        public Cell SetBold()
        {
            _style.Bold = true;
            return this;
        }

        public Cell SetVerticalAlignment(VerticalAlignment alignment)
        {
            _verticalAlignment = alignment;
            return this;
        }

        public Cell SetBackgroundColor(Color color)
        {
            _backgroundColor = color;
            return this;
        }

        public Cell SetHeight(float height)
        {
            _height = height;
            return this;
        }

        public Cell SetBorder(Border border)
        {
            _border = border;
            return this;
        }

        internal PdfPCell ToPdfCell()
        {
            // Every cell here gets a padding of 3, while iText 7 gives a cell 2 points by default.
            var cell = new PdfPCell { Padding = 3 };
            foreach (var item in _content)
            {
                if (item is Image image)
                {
                    cell.AddElement(image.ToPdfImage());
                    continue;
                }

                if (item is Paragraph paragraph)
                {
                    // The cell's font, size, colour, weight and alignment reach only paragraphs
                    // placed directly in it here, while iText 7 lets them inherit into nested
                    // elements too.
                    paragraph.SetDefaultStyle(_style);
                    if (_textAlignment.HasValue)
                    {
                        paragraph.SetDefaultAlignment(_textAlignment.Value);
                    }
                }

                cell.AddElement(((IPdfElement)item).ToPdfElement());
            }

            if (_verticalAlignment.HasValue)
            {
                cell.VerticalAlignment = _verticalAlignment.Value switch
                {
                    VerticalAlignment.MIDDLE => iTextSharp.text.Element.ALIGN_MIDDLE,
                    VerticalAlignment.BOTTOM => iTextSharp.text.Element.ALIGN_BOTTOM,
                    _ => iTextSharp.text.Element.ALIGN_TOP
                };
            }

            if (_backgroundColor != null)
            {
                cell.BackgroundColor = _backgroundColor.BaseColor;
            }

            if (_height.HasValue)
            {
                cell.MinimumHeight = _height.Value;
            }

            if (_border is SolidBorder solid)
            {
                cell.Border = iTextSharp.text.Rectangle.BOX;
                cell.BorderWidth = solid.Width;
                cell.BorderColor = solid.Color.BaseColor;
            }
            else
            {
                // Borders other than SolidBorder draw nothing here, while iText 7 draws dashed,
                // dotted and other kinds.
                cell.Border = iTextSharp.text.Rectangle.NO_BORDER;
            }

            return cell;
        }
    }
}
