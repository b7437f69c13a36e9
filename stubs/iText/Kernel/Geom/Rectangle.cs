// Stand-in for iText 7's iText.Kernel.Geom.Rectangle: a box in points from the lower left corner.
namespace iText.Kernel.Geom
{
    /// <summary>
    /// Only these getters are offered; iText's class also has GetX, GetY, GetRight, GetBottom and
    /// setters.
    /// </summary>
    public class Rectangle
    {
        public Rectangle(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public Rectangle(float x, float y, float width, float height) : this(width, height)
        {
            X = x;
            Y = y;
        }

        internal float X { get; }

        internal float Y { get; }

        internal float Width { get; }

        internal float Height { get; }

        public float GetLeft()
        {
            return X;
        }

        public float GetTop()
        {
            return Y + Height;
        }

        public float GetWidth()
        {
            return Width;
        }

        public float GetHeight()
        {
            return Height;
        }
    }
}
