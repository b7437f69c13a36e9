// Stand-in for iText 7's iText.Kernel.Pdf.PdfReader: reads a PDF from a stream, an iTextSharp reader.
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        public PdfReader(Stream stream)
        {
            Reader = new iTextSharp.text.pdf.PdfReader(stream);
        }

        internal iTextSharp.text.pdf.PdfReader Reader { get; }
    }
}
