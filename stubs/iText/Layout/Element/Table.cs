// Stand-in for iText 7's iText.Layout.Element.Table: a table of columns of relative widths; its header cells come
// first, repeated on each page, and a row left incomplete is completed with empty cells.
using System.Collections.Generic;
using System.Linq;
using iText.Layout.Properties;

namespace iText.Layout.Element
{
    public class Table : IBlockElement, IPdfElement
    {
        private readonly float[] _columnWidths;
        private readonly List<Cell> _headerCells = new List<Cell>();
        private readonly List<Cell> _cells = new List<Cell>();
        private float _widthPercentage = 80;

        public Table(UnitValue[] columnWidths)
        {
            _columnWidths = columnWidths.Select(w => w.Value).ToArray();
        }

        public Table SetWidth(UnitValue width)
        {
            _widthPercentage = width.Value;
            return this;
        }

        public Table AddHeaderCell(Cell cell)
        {
            _headerCells.Add(cell);
            return this;
        }

        public Table AddCell(Cell cell)
        {
            _cells.Add(cell);
            return this;
        }

        public Table AddCell(IBlockElement element)
        {
            return AddCell(new Cell().Add(element));
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var table = new iTextSharp.text.pdf.PdfPTable(_columnWidths) { WidthPercentage = _widthPercentage, SpacingAfter = 6 };
            foreach (var cell in _headerCells)
            {
                table.AddCell(cell.ToPdfCell());
            }

            table.CompleteRow();
            table.HeaderRows = (_headerCells.Count + _columnWidths.Length - 1) / _columnWidths.Length;
            foreach (var cell in _cells)
            {
                table.AddCell(cell.ToPdfCell());
            }

            table.CompleteRow();
            return table;
        }
    }
}
