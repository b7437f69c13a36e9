// Stand-in for iText 7's iText.Layout.Element.Cell: a cell of a table holding blocks and images, with or without
// its border, its paragraphs aligned as it says.
using System.Collections.Generic;
using iText.Layout.Borders;
using iText.Layout.Properties;

namespace iText.Layout.Element
{
    public class Cell
    {
        private readonly List<object> _content = new List<object>();
        private bool _noBorder;
        private TextAlignment? _alignment;

        public Cell SetBorder(Border border)
        {
            _noBorder = border == Border.NO_BORDER;
            return this;
        }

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
            _alignment = alignment;
            return this;
        }

        internal iTextSharp.text.pdf.PdfPCell ToPdfCell()
        {
            var cell = new iTextSharp.text.pdf.PdfPCell { Padding = 3 };
            if (_noBorder)
            {
                cell.Border = iTextSharp.text.Rectangle.NO_BORDER;
            }

            foreach (var item in _content)
            {
                if (item is Image image)
                {
                    cell.AddElement(image.ToPdfImage());
                }
                else
                {
                    if (item is Paragraph paragraph && _alignment.HasValue)
                    {
                        paragraph.SetDefaultAlignment(_alignment.Value);
                    }

                    cell.AddElement(((IPdfElement)item).ToPdfElement());
                }
            }

            return cell;
        }

        internal static int ToPdfAlignment(TextAlignment? alignment)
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
