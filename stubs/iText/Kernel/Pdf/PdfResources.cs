// Stand-in for iText 7's iText.Kernel.Pdf.PdfResources: the resources of a page (the fonts a canvas uses are added
// by iTextSharp as it draws).
namespace iText.Kernel.Pdf
{
    public class PdfResources
    {
    }
}
