// Stand-in for iText 7's iText.Layout.Element.IBlockElement: an element a document lays out as a block.
namespace iText.Layout.Element
{
    public interface IBlockElement
    {
    }
}
