// Stand-in for iText 7's iText.Kernel.Pdf.Canvas.PdfCanvas: path and text drawing on an iTextSharp content
// byte stream.
using iText.Kernel.Font;
using iText.Kernel.Pdf.Xobject;

namespace iText.Kernel.Pdf.Canvas
{
    /// <summary>
    /// Release does nothing here, so the canvas stays usable after it; iText's Release drops its
    /// content stream.
    /// </summary>
    public class PdfCanvas
    {
        private readonly PdfDocument _document;
        private readonly iTextSharp.text.pdf.PdfContentByte _content;

        public PdfCanvas(PdfFormXObject xObject, PdfDocument document)
        {
            _document = document;
            _content = xObject.GetTemplate(document);
        }

        /// <summary>
        /// Here resources is ignored; iText adds the fonts set on the canvas to them.
        /// </summary>
        public PdfCanvas(PdfStream contentStream, PdfResources resources, PdfDocument document)
        {
            _document = document;
            _content = contentStream.Content;
        }

        internal iTextSharp.text.pdf.PdfContentByte Content => _content;

        public PdfDocument GetDocument()
        {
            return _document;
        }

        public PdfCanvas MoveTo(double x, double y)
        {
            _content.MoveTo(x, y);
            return this;
        }

        public PdfCanvas LineTo(double x, double y)
        {
            _content.LineTo(x, y);
            return this;
        }

        public PdfCanvas Stroke()
        {
            _content.Stroke();
            return this;
        }

        public PdfCanvas BeginText()
        {
            _content.BeginText();
            return this;
        }

        public PdfCanvas SetFontAndSize(PdfFont font, float size)
        {
            _content.SetFontAndSize(font.BaseFont, size);
            return this;
        }

        public PdfCanvas MoveText(double x, double y)
        {
            _content.MoveText((float)x, (float)y);
            return this;
        }

        public PdfCanvas ShowText(string text)
        {
            _content.ShowText(text);
            return this;
        }

        public PdfCanvas EndText()
        {
            _content.EndText();
            return this;
        }

        /// <summary>
        /// Done with the canvas; what it drew stays in the page's content.
        /// </summary>
        public void Release()
        {
        }
    }
}
