using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Abp.Localization;
using iText.IO.Font.Constants;
using iText.Kernel.Events;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;

namespace Peltafen.Compliance.Pdf
{
    /// <summary>
    /// Base of the PDF documents: the fonts, cells, headings and paragraphs they are made of, texts in the user's
    /// language, simple HTML as paragraphs and a footer on the pages.
    /// </summary>
    public abstract class DocBuilder
    {
        private const float DataFontSize = 9;

        protected PdfFont PdfFontHelvetica { get; } = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);

        protected PdfFont PdfFontHelveticaBold { get; } = PdfFontFactory.CreateFont(StandardFonts.HELVETICA_BOLD);

        protected Document CreateDefaultDocument(PdfDocument pdf)
        {
            return new Document(pdf);
        }

        protected string L(string name)
        {
            return LocalizationHelper.GetString(ComplianceConsts.LocalizationSourceName, name);
        }

        protected string L(string name, params object[] args)
        {
            return string.Format(L(name), args);
        }

        protected Cell CreateTableCell()
        {
            return new Cell();
        }

        protected Cell CreateTableCell(string text)
        {
            return new Cell().Add(CreateDataParagraph(text));
        }

        protected Cell CreateTableHeaderLeft(string text)
        {
            return new Cell().Add(new Paragraph(text).SetFont(PdfFontHelveticaBold).SetFontSize(DataFontSize)).SetTextAlignment(TextAlignment.LEFT);
        }

        protected Cell CreateTableHeaderCenter(string text)
        {
            return new Cell().Add(new Paragraph(text).SetFont(PdfFontHelveticaBold).SetFontSize(DataFontSize)).SetTextAlignment(TextAlignment.CENTER);
        }

        protected IBlockElement CreateHeading2(string text)
        {
            return new Paragraph(text).SetFont(PdfFontHelveticaBold).SetFontSize(13);
        }

        protected Paragraph CreateDataParagraph(string text)
        {
            return new Paragraph(text).SetFont(PdfFontHelvetica).SetFontSize(DataFontSize);
        }

        protected Paragraph CreateNotAvailableParagraph()
        {
            return CreateDataParagraph(L("NotAvailable"));
        }

        /// <summary>
        /// A paragraph for each paragraph, line or list item of the HTML, its text without the markup.
        /// </summary>
        protected void HtmlToBlockElements(string html, Action<IBlockElement> add)
        {
            var blocks = Regex.Split(html, @"<\s*(?:br|/p|/div|/li|/h\d)\s*/?\s*>", RegexOptions.IgnoreCase);
            foreach (var text in blocks.Select(b => WebUtility.HtmlDecode(Regex.Replace(b, "<[^>]*>", string.Empty)).Trim()).Where(t => t.Length > 0))
            {
                add(CreateDataParagraph(text));
            }
        }

        /// <summary>
        /// Writes the text for the page's number at the foot of each page that ends from now on; the number of pages
        /// is not known then (-1).
        /// </summary>
        protected void PageNumbering(PdfDocument pdf, Document document, Func<int, int, string> text)
        {
            pdf.AddEventHandler(PdfDocumentEvent.END_PAGE, new PageFooter(text));
        }

        private class PageFooter : IEventHandler
        {
            private readonly Func<int, int, string> _text;

            public PageFooter(Func<int, int, string> text)
            {
                _text = text;
            }

            public void HandleEvent(Event @event)
            {
                var pageEvent = (PdfDocumentEvent)@event;
                var pdf = pageEvent.GetDocument();
                var page = pageEvent.GetPage();
                var canvas = new PdfCanvas(page.NewContentStreamBefore(), page.GetResources(), pdf);
                new Canvas(canvas, new Rectangle(0, 0, 595, 40))
                    .SetFontSize(7)
                    .ShowTextAligned(_text(pdf.GetPageNumber(page), -1), 297, 20, TextAlignment.CENTER);
            }
        }
    }
}
