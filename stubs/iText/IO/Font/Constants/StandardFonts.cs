// Stand-in for iText 7's iText.IO.Font.Constants.StandardFonts: the names of the standard PDF fonts.
namespace iText.IO.Font.Constants
{
    public static class StandardFonts
    {
        public const string HELVETICA = "Helvetica";

        public const string HELVETICA_BOLD = "Helvetica-Bold";

        public const string TIMES_ROMAN = "Times-Roman";

        public const string TIMES_BOLD = "Times-Bold";
    }
}
