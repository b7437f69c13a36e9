// Stand-in for iText 7's iText.Layout.Element.Paragraph: a paragraph of text.
namespace iText.Layout.Element
{
    public class Paragraph : IBlockElement, IPdfElement
    {
        private readonly string _text;

        public Paragraph(string text)
        {
            _text = text;
        }

        iTextSharp.text.IElement IPdfElement.ToPdfElement()
        {
            return new iTextSharp.text.Paragraph(_text);
        }
    }
}
