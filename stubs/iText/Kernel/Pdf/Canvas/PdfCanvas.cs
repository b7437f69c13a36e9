// Stand-in for iText 7's iText.Kernel.Pdf.Canvas.PdfCanvas: path drawing on an iTextSharp content byte
// stream.
using iText.Kernel.Pdf.Xobject;

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        private readonly PdfDocument _document;
        private readonly iTextSharp.text.pdf.PdfContentByte _content;

        public PdfCanvas(PdfFormXObject xObject, PdfDocument document)
        {
            _document = document;
            _content = xObject.GetTemplate(document);
        }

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
    }
}
