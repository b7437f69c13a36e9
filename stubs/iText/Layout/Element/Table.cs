// Stand-in for iText 7's iText.Layout.Element.Table: a table of cells with header cells repeated on each
// page, an iTextSharp table (its own border drawn around it on each page).
using System.Collections.Generic;
using System.Linq;
using iText.Layout.Borders;
using iText.Layout.Properties;
using iTextSharp.text.pdf;

namespace iText.Layout.Element
{
    public class Table : IBlockElement, IPdfElement
    {
        private readonly int _numColumns;
        private readonly List<Cell> _headerCells = new List<Cell>();
        private readonly List<Cell> _cells = new List<Cell>();
        private UnitValue _width;
        private Border _border;

        public Table(int numColumns, bool largeTable)
        {
            _numColumns = numColumns;
        }

        public Table SetWidth(UnitValue width)
        {
            _width = width;
            return this;
        }

        public Table SetBorder(Border border)
        {
            _border = border;
            return this;
        }

        public Table AddCell(Cell cell)
        {
            _cells.Add(cell);
            return this;
        }

        public Table AddHeaderCell(Cell cell)
        {
            _headerCells.Add(cell);
            return this;
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            var table = new PdfPTable(_numColumns)
            {
                HeaderRows = (_headerCells.Count + _numColumns - 1) / _numColumns
            };
            foreach (var cell in _headerCells.Concat(_cells))
            {
                table.AddCell((PdfPCell)((IPdfElement)cell).ToPdfElement());
            }

            table.CompleteRow();
            var width = _width != null && _width.IsPercent ? _width.Value : 100;
            table.WidthPercentage = width;
            if (_border is SolidBorder solid)
            {
                table.TableEvent = new BorderEvent(solid);
            }

            return table;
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
