// Stand-in for iText 7's iText.Layout.Borders.Border: the border of a cell or table; NO_BORDER draws none.
namespace iText.Layout.Borders
{
    public abstract class Border
    {
        public static readonly Border NO_BORDER = new NoBorder();

        private class NoBorder : Border
        {
        }
    }
}
