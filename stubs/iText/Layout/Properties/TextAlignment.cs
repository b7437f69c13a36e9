// Stand-in for iText 7's iText.Layout.Properties.TextAlignment.
namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT,
        CENTER,
        RIGHT,
        JUSTIFIED
    }
}
