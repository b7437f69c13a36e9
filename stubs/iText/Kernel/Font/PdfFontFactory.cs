// Stand-in for iText 7's iText.Kernel.Font.PdfFontFactory: a standard font by name, in the Windows-1252 encoding.
using iTextSharp.text.pdf;

namespace iText.Kernel.Font
{
    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(string fontName)
        {
            return new PdfFont(BaseFont.CreateFont(fontName, BaseFont.CP1252, false));
        }
    }
}
