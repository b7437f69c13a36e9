// Stand-in for iText 7's iText.Layout.Element.Table: a table of columns of equal, relative or point widths, an
// iTextSharp table; its header cells come first, repeated on each page, a row left incomplete is completed with empty
// cells, its background fills the cells that have none of their own, and its own border is drawn around it on each
// page.
using System.Collections.Generic;
using System.Linq;
using iText.Kernel.Colors;
using iText.Layout.Borders;
using iText.Layout.Properties;
using iTextSharp.text.pdf;

namespace iText.Layout.Element
{
    public class Table : IBlockElement, IPdfElement
    {
        private readonly float[] _columnWidths;
        private readonly List<Cell> _headerCells = new List<Cell>();
        private readonly List<Cell> _cells = new List<Cell>();
        /// <summary>
        /// A table whose width is never set spans 80 per cent here, while iText 7 sizes it to its
        /// content.
        /// </summary>
        private float _widthPercentage = 80;
        private float? _pointWidth;
        private Border _border;
        private Color _backgroundColor;

        public Table(UnitValue[] columnWidths)
        {
            _columnWidths = columnWidths.Select(w => w.Value).ToArray();
            if (columnWidths.All(w => w.IsPoint))
            {
                _pointWidth = _columnWidths.Sum();
            }
        }

        public Table(int numColumns) : this(numColumns, false)
        {
        }

        /// <summary>
        /// largeTable is ignored here, while in iText 7 it lets a table be flushed in parts while
        /// it is built.
        /// </summary>
        public Table(int numColumns, bool largeTable) : this(UnitValue.CreatePercentArray(Enumerable.Repeat(1f, numColumns).ToArray()))
        {
        }

        public Table SetWidth(UnitValue width)
        {
            // Every width is taken as a percentage here, point values included, unlike iText 7.
            _widthPercentage = width.Value;
            _pointWidth = null;
            return this;
        }

        public Table UseAllAvailableWidth()
        {
            return SetWidth(UnitValue.CreatePercentValue(100));
        }

        public Table SetBackgroundColor(Color color)
        {
            _backgroundColor = color;
            return this;
        }

        public Table SetBorder(Border border)
        {
            _border = border;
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
            var table = new PdfPTable(_columnWidths) { WidthPercentage = _widthPercentage, SpacingAfter = 6 };
            if (_pointWidth.HasValue)
            {
                table.TotalWidth = _pointWidth.Value;
                table.LockedWidth = true;
            }

            foreach (var cell in _headerCells)
            {
                table.AddCell(ToPdfCell(cell));
            }

            table.CompleteRow();
            table.HeaderRows = (_headerCells.Count + _columnWidths.Length - 1) / _columnWidths.Length;
            foreach (var cell in _cells)
            {
                table.AddCell(ToPdfCell(cell));
            }

            table.CompleteRow();
            if (_border is SolidBorder solid)
            {
                table.TableEvent = new BorderEvent(solid);
            }

            return table;
        }

        private PdfPCell ToPdfCell(Cell cell)
        {
            var pdfCell = cell.ToPdfCell();
            pdfCell.BackgroundColor ??= _backgroundColor?.BaseColor;
            return pdfCell;
        }

        private class BorderEvent : IPdfPTableEvent
        {
            private readonly SolidBorder _border;

            public BorderEvent(SolidBorder border)
            {
                _border = border;
            }

            public void TableLayout(PdfPTable table, float[][] widths, float[] heights, int headerRows, int rowStart, PdfContentByte[] canvases)
            {
                var canvas = canvases[PdfPTable.LINECANVAS];
                var left = widths[0][0];
                var right = widths[0][widths[0].Length - 1];
                canvas.SaveState();
                canvas.SetLineWidth(_border.Width);
                canvas.SetColorStroke(_border.Color.BaseColor);
                canvas.Rectangle(left, heights[heights.Length - 1], right - left, heights[0] - heights[heights.Length - 1]);
                canvas.Stroke();
                canvas.RestoreState();
            }
        }
    }
}
