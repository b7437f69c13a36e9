// Stand-in for iText 7's iText.Layout.Element.AreaBreak: added to a document, it starts a new page.
namespace iText.Layout.Element
{
    public class AreaBreak : IBlockElement
    {
    }
}
