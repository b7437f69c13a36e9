// Stand-in for iText 7's iText.Layout.Properties.VerticalAlignment.
namespace iText.Layout.Properties
{
    public enum VerticalAlignment
    {
        TOP,
        MIDDLE,
        BOTTOM
    }
}
