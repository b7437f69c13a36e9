// Stand-in for iText 7's iText.Kernel.Pdf.PdfWriter: the stream a PDF document is written to.
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        public PdfWriter(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }
}
