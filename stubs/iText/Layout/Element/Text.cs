// Stand-in for iText 7's iText.Layout.Element.Text: a run of text in a paragraph, in its own font, size, colour,
// weight and slant where it sets them, else in the paragraph's.
using iText.Kernel.Colors;
using iText.Kernel.Font;

namespace iText.Layout.Element
{
    public class Text
    {
        private readonly string _text;

        public Text(string text)
        {
            _text = text ?? string.Empty;
        }

        internal TextStyle Style { get; } = new TextStyle();

        public Text SetFont(PdfFont font)
        {
            Style.Font = font;
            return this;
        }

        public Text SetFontSize(float fontSize)
        {
            Style.FontSize = fontSize;
            return this;
        }

        public Text SetFontColor(Color color)
        {
            Style.FontColor = color;
            return this;
        }

        public Text SetBold()
        {
            Style.Bold = true;
            return this;
        }

        public Text SetItalic()
        {
            Style.Italic = true;
            return this;
        }

        internal iTextSharp.text.Chunk ToChunk(TextStyle paragraphStyle)
        {
            return new iTextSharp.text.Chunk(_text, Style.Within(paragraphStyle).ToFont());
        }
    }
}
