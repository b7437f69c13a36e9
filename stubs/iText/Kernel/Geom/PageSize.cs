// Stand-in for iText 7's iText.Kernel.Geom.PageSize: the size of a page, a box from the origin.
namespace iText.Kernel.Geom
{
    public class PageSize : Rectangle
    {
        public static readonly PageSize LETTER = new PageSize(612, 792);

        public PageSize(float width, float height) : base(width, height)
        {
        }
    }
}
