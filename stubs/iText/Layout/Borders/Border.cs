// Stand-in for iText 7's iText.Layout.Borders.Border: the border of an element; NO_BORDER is none.
namespace iText.Layout.Borders
{
    public abstract class Border
    {
        public static readonly Border NO_BORDER = null;
    }
}
