// Stand-in for iText 7's iText.Kernel.Pdf.PdfWriter: the stream a PDF document is written to; closing or
// disposing it closes the stream.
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

        public void Close()
        {
            Stream.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
