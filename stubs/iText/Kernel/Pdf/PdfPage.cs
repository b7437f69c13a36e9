// Stand-in for iText 7's iText.Kernel.Pdf.PdfPage: a page of a document being written.
namespace iText.Kernel.Pdf
{
    public class PdfPage
    {
        private readonly iTextSharp.text.pdf.PdfWriter _writer;

        internal PdfPage(iTextSharp.text.pdf.PdfWriter writer, int number)
        {
            _writer = writer;
            Number = number;
        }

        internal int Number { get; }

        /// <summary>
        /// The content drawn under the page's own content.
        /// </summary>
        public PdfStream NewContentStreamBefore()
        {
            return new PdfStream(_writer.DirectContentUnder);
        }

        /// <summary>
        /// The content drawn over the page's own content.
        /// </summary>
        public PdfStream NewContentStreamAfter()
        {
            return new PdfStream(_writer.DirectContent);
        }

        public Geom.Rectangle GetPageSize()
        {
            var size = _writer.PageSize;
            return new Geom.Rectangle(size.Left, size.Bottom, size.Width, size.Height);
        }

        public PdfResources GetResources()
        {
            return new PdfResources();
        }
    }
}
