// Stand-in for iText 7's iText.Kernel.Font.PdfFont: a font of a document, an iTextSharp base font.
using iTextSharp.text.pdf;

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal PdfFont(BaseFont baseFont)
        {
            BaseFont = baseFont;
        }

        internal BaseFont BaseFont { get; }
    }
}
