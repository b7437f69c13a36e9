// Stand-in for iText 7's iText.Kernel.Pdf.PdfStream: the content of a PDF stream object.
using iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
    public class PdfStream
    {
        private readonly PdfContentByte _content;

        internal PdfStream(PdfContentByte content)
        {
            _content = content;
        }

        internal PdfContentByte Content => _content;

        public byte[] GetBytes()
        {
            return _content == null ? new byte[0] : _content.InternalBuffer.ToByteArray();
        }
    }
}
