// Stand-in for iText 7's iText.Kernel.Font.PdfFontFactory: a standard font by its name, in Windows-1252.
using iTextSharp.text.pdf;

namespace iText.Kernel.Font
{
    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(string fontProgram)
        {
            return new PdfFont(BaseFont.CreateFont(fontProgram, BaseFont.CP1252, BaseFont.NOT_EMBEDDED));
        }
    }
}
