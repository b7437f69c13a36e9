// Part of the iText 7 stand-in: the font, size, colour, weight and slant set on a text, a paragraph or a cell;
// what one leaves unset comes from the one it is in.
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iTextSharp.text;

namespace iText.Layout.Element
{
    internal class TextStyle
    {
        public PdfFont Font { get; set; }

        public float? FontSize { get; set; }

        public Color FontColor { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public float Size => FontSize ?? 12;

        public TextStyle Within(TextStyle outer)
        {
            return new TextStyle
            {
                Font = Font ?? outer.Font,
                FontSize = FontSize ?? outer.FontSize,
                FontColor = FontColor ?? outer.FontColor,
                Bold = Bold || outer.Bold,
                Italic = Italic || outer.Italic
            };
        }

        public iTextSharp.text.Font ToFont()
        {
            var style = (Bold ? iTextSharp.text.Font.BOLD : 0) | (Italic ? iTextSharp.text.Font.ITALIC : 0);
            var color = FontColor?.BaseColor ?? BaseColor.Black;
            return Font == null
                ? new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, Size, style, color)
                : new iTextSharp.text.Font(Font.BaseFont, Size, style, color);
        }
    }
}
