// Stand-in for iText 7's iText.Kernel.Geom.Rectangle: a box in points from the lower left corner.
namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        public Rectangle(float width, float height)
        {
            Width = width;
            Height = height;
        }

        internal float Width { get; }

        internal float Height { get; }
    }
}
