// Part of the iText 7 stand-in: how a layout element becomes the iTextSharp element that draws it.
namespace iText.Layout.Element
{
    internal interface IPdfElement
    {
        iTextSharp.text.IElement ToPdfElement();
    }
}
