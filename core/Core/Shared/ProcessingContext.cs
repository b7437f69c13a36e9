using iTextSharp.text.html.simpleparser;

namespace Peltafen.Compliance.Core.Shared
{
    /// <summary>
    /// What the HTML to PDF conversions of one export share: the style sheet of the pages.
    /// </summary>
    public class ProcessingContext
    {
        public ProcessingContext()
        {
            StyleSheet = new StyleSheet();
            StyleSheet.LoadTagStyle("h2", "size", "14");
            StyleSheet.LoadTagStyle("td", "size", "9");
        }

        internal StyleSheet StyleSheet { get; }
    }
}
