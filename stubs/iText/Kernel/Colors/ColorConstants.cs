// Stand-in for iText 7's iText.Kernel.Colors.ColorConstants: the named colours.
using iTextSharp.text;

namespace iText.Kernel.Colors
{
    public static class ColorConstants
    {
        public static readonly Color BLACK = new Color(BaseColor.Black);

        public static readonly Color LIGHT_GRAY = new Color(BaseColor.LightGray);

        public static readonly Color WHITE = new Color(BaseColor.White);
    }
}
