// Stand-in for iText 7's iText.Kernel.Pdf.PdfWriter: the stream a PDF document is written to, closed with the writer.
using System;
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        public PdfWriter(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
