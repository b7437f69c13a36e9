// Stand-in for iText 7's iText.Kernel.Colors.Color: a colour, an iTextSharp colour.
using iTextSharp.text;

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal Color(BaseColor baseColor)
        {
            BaseColor = baseColor;
        }

        internal BaseColor BaseColor { get; }
    }
}
