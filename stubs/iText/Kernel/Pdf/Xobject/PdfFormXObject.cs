// Stand-in for iText 7's iText.Kernel.Pdf.Xobject.PdfFormXObject: a form XObject, made an iTextSharp
// template of the document a canvas first draws it for.
using iText.Kernel.Geom;
using iTextSharp.text.pdf;

namespace iText.Kernel.Pdf.Xobject
{
    public class PdfFormXObject
    {
        private readonly Rectangle _bBox;

        public PdfFormXObject(Rectangle bBox)
        {
            _bBox = bBox;
        }

        protected PdfFormXObject() : this(new Rectangle(0, 0))
        {
        }

        internal PdfTemplate Template { get; private set; }

        public PdfStream GetPdfObject()
        {
            return new PdfStream(Template);
        }

        internal PdfTemplate GetTemplate(PdfDocument document)
        {
            return Template ??= PdfTemplate.CreateTemplate(document.Writer, _bBox.Width, _bBox.Height);
        }
    }
}
