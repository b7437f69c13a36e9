// Stand-in for iText 7's iText.Layout.Borders.SolidBorder: a solid line of a colour and width.
using iText.Kernel.Colors;

namespace iText.Layout.Borders
{
    public class SolidBorder : Border
    {
        public SolidBorder(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        internal Color Color { get; }

        internal float Width { get; }
    }
}
